/*
 * Covers the screen while a lesson loads, with a random background color and, if given, the lesson
 * name and cover image. The "id" extra triggers a hot-update asset load; the default image stays
 * up until the loaded sprite replaces it. Appear and disappear are driven by Animator bools, and
 * the disappear callback waits half a second for the exit animation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UILoadingGame : UIBase
{
    [SerializeField] GameObject _defaultImgObj;
    [SerializeField] Image _img;
    [SerializeField] private Text _txt;
    [SerializeField] private Image _bg;
    [SerializeField] private Color[] _bgColors;
    [SerializeField] private Animator _anima;

    private string _id;
    protected override IEnumerator AppearAnimation()
    {
        _anima.SetBool("Quit", false);
        // Access is set for one frame and then cleared, so the animator sees a one-frame trigger.
        yield return new WaitForEndOfFrame();
        _anima.SetBool("Access",true);
        yield return new WaitForEndOfFrame();
        _anima.SetBool("Access", false);
    }

    public override void DisappearAnimation(Callback finishAction)
    {
        _anima.SetBool("Quit", true);
        // The base disappear, and so the finish callback, runs 0.5 seconds after Quit is set,
        // leaving time for the exit animation.
        Delay.DelayInvoke(this, () => base.DisappearAnimation(finishAction), 0.5f);

    }

    protected override void GetIntentHandle(UIIntent intent)
    {
        RandomBgColor();
        if (intent.ExistExtra("name"))
        {
            _txt.text= (string)intent.GetExtra("name");
        }

        if (intent.ExistExtra("id"))
        {
            _id = (string)intent.GetExtra("id");
            LoadLessonImgRes();
        }
    }

    public override void OnBackPressed()
    {
       
    }

    private void RandomBgColor()
    {
        // The int overload excludes the upper bound, so any index from 0 to Length-1 can be
        // chosen.
        int index = Random.Range(0, _bgColors.Length);
        _bg.color = _bgColors[index];
    }

    private void LoadLessonImgRes()
    {
        _defaultImgObj.SetActive(true);
        AssetItem assetItem = new AssetItem("commonres/lessonimg", "LessonImgRes").SetHotUpdate().SetFinishCallBack(OnLessonImgResLoadDone);
        ResourcesManager.Instance.Load(assetItem);
    }

    private void OnLessonImgResLoadDone(AssetItem item)
    {
        if (item == null)
        {
            Debug.LogError("课程封面图资源加载失败");
            return;
        }
        if (item.AssetStage == EASSETSTAGE.LOADED)
        {
            // Takes the first loaded object's ResProvider and reads the sprite for this lesson id;
            // the asset item is unloaded once the sprite is taken.
            ResProvider res = (item.AssetObjectDic[item.AssetNameList[0]] as GameObject).GetComponent<ResProvider>();
            if (res != null)
            {
                _img.sprite = res.GetSprite("UI_TeachLevel_LessonImg_" + _id);
                _img.gameObject.SetActive(true);
                _defaultImgObj.SetActive(false);
            }
            ResourcesManager.Instance.UnLoad(item);
        }
        else
        {
            Debug.LogError("课程封面图资源加载失败");
        }
    }
}
