/*
 * Runs a shape quiz panel that asks the player to tap the image matching a shape name, and reports
 * the outcome through _ChooseResultCallBack: (true,false) for a match, (false,true) after a wrong
 * tap and (false,false) on close. Init fills the shape id pool once at creation. Each OnVisible
 * refreshes the images and pauses GameRest's timer until OnStop. A wrong tap sets _playing, so
 * Update shakes bg until the delayed failure callback fires. InitData must be called before any
 * tap or close, since the callback is invoked without a null check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UIParentLock : UIBase
{
    public Text QuestionT;
    public List<Image> ImageList;
    public List<GameObject> SpriteList;
    [SerializeField]
    private Button _closeBtn;
    [SerializeField]
    private AudioClip _tipClip;
    /// <summary>
    /// Pool of shape ids to draw from. Refresh removes ids from it and puts them back within the
    /// same call, so its contents are restored between rounds.
    /// </summary>
    private List<int> _shapeList = new List<int>();
    private List<Shapedata> _shapedata;
    public Callback CloseCallback;
    public Callback<bool, bool> _ChooseResultCallBack;
    public Transform bg;
    private int _right;
    private bool _playing;
    private float _timer;
    public float Duration = 0.3f;
    public Vector2 Min;
    public Vector2 Max;
    private Vector3 _origin;
    public override void OnBackPressed()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();

        Init();

        _closeBtn.onClick.AddListener(OnCloseClick);

        _origin = bg.transform.localPosition;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        if (ImageList != null)
        {
            ImageList.Clear();
        }

        AudioManager.Instance.StopSound(_tipClip);

        if(!_playing)
            CommonAudioResManager.Instance.PlayAudio("Audio/ClickUIBtn");
    }

    public override void OnVisible()
    {
        base.OnVisible();

        // Pauses the game timer while the quiz is open. OnStop sets it running again.
        GameRest.Instance.RunTimer = false;

        _handelAble = true;

        Refresh("init");

        AudioManager.Instance.PlaySound(_tipClip, false, 1, null);
    }

    public override void OnStop()
    {
        base.OnStop();

        CloseCallback = null;

        GameRest.Instance.RunTimer = true;
    }

    public override void OnResume()
    {
        base.OnResume();
    }

    public override void OnPause()
    {
        base.OnPause();
    }

    public void InitData(Callback<bool,bool> ChooseResultCallBack)
    {
        _ChooseResultCallBack = ChooseResultCallBack;
    }

    public void Refresh(string init)
    {
        if (!_handelAble)
            return;

        var shapeD = XmlManager.Instance.ShapeData;

        if (init == "init")
        {
            shapeD.ResetCount();
        }

        List<int> nums = new List<int>();

        // Ids from the previous round are taken out of the pool first, so they cannot be drawn
        // again. For example, with a pool of 6 ids, 3 images and 3 previous ids, this round draws
        // only from the other 3.
        var shapeNo = shapeD.LastID;

        if (shapeNo != null)
        {
            for (int j = 0; j < shapeNo.Count; j++)
            {
                _shapeList.Remove(shapeNo[j]);
            }
        }

        // Draws without replacement, one id per image. This needs the pool to hold at least
        // ImageList.Count ids after the previous ids are removed.
        for (int i = 0; i < ImageList.Count; i++)
        {
            var num = UnityEngine.Random.Range(0, _shapeList.Count);
            nums.Add(_shapeList[num]);
            _shapeList.Remove(_shapeList[num]);
        }

        shapeD.SetList(nums);
        LoadImage(nums);
        var tempR = UnityEngine.Random.Range(0, nums.Count);
        _right = nums[tempR];
        // LoadImage names each image after its id, and OnClick subtracts 1 from that name, so both
        // sides compare the id minus 1.
        _right -= 1;//按钮名字为下标+1
        SetQusText(nums, tempR);

        _shapeList.AddRange(nums);
        if (shapeNo != null)
        {
            for (int j = 0; j < shapeNo.Count; j++)
            {
                _shapeList.Add(shapeNo[j]);
            }
        }
    }

    public void OnClick(GameObject ob)
    {
        if (!_handelAble)
            return;

        int no;
        // If the name does not parse, no is 0 and no-1 is -1. That cannot equal an _right made
        // from a positive id.
        int.TryParse(ob.name, out no);

        if (_handelAble)
        {
            if(no-1 == _right)
            { 
                _ChooseResultCallBack(true, false);
            }else
            {
                _handelAble = false;
                // When time is slowed, failure is reported at once, with no sound or shake.
                if (Time.timeScale < 1)
                {
                    _ChooseResultCallBack(false, true);
                    return;
                }

                CommonAudioResManager.Instance.PlayAudio("Audio/ClickUIBtn");
                _playing = true;
                Invoke("FailCloseUI", 0.5f);
            }
        }
    }

    private void Update()
    {
        if (_playing)
        {
            _timer += Time.deltaTime;

            // With the default Duration of 0.3, bg jumps about three times a second, to a random
            // offset within Min..Max from its position saved at creation.
            if (_timer > Duration)
            {
                DoShake();
                _timer = 0;
            }
        }
    }

    private void DoShake()
    {
        float x = _origin.x + UnityEngine.Random.Range(Min.x, Max.x);
        float y = _origin.y + UnityEngine.Random.Range(Min.y, Max.y);
        bg.transform.localPosition = new Vector3(x, y, transform.localPosition.z);
    }

    private void FailCloseUI()
    {
        _ChooseResultCallBack(false, true);
    }

    public void OnCloseClick()
    {
        if (!_handelAble)
            return;

        if (CloseCallback != null)
        {
            CloseCallback();
        }

        _ChooseResultCallBack(false,false);
    }

    public void OnRefreshClick()
    {

    }

    private void Init()
    {
        var shapeD = XmlManager.Instance.ShapeData;

        if (shapeD != null && shapeD.List.Count > 0)
        {
            _shapedata = shapeD.List;

            for(int i = 0; i < _shapedata.Count; i++)
            {
                _shapeList.Add(_shapedata[i].Id);
            }
        }
    }

    private void SetQusText(List<int> qus,int right)
    {
        // Shape ids are used as 1-based indexes into _shapedata.
        var s = _shapedata[qus[right]-1];
        QuestionT.text = s.Shape;
    }

    private void LoadImage(List<int> qus)
    {
        for(int i = 0;i < ImageList.Count; i++)
        {
            var s = _shapedata[qus[i] - 1];
            ImageList[i].name = s.Id.ToString();
            ChangePic(ImageList[i], s.Path);
        }
    }

    private void ChangePic(Image image, string namePic)
    {
        int i = 0;
        // If several sprites share the name, the last one wins. If none matches, the sprite at
        // index 0 is used.
        if (SpriteList != null)
        {
            for (int j = 0; j < SpriteList.Count; j++)
            {
                if (namePic == SpriteList[j].name)
                {
                    i = j;
                }
            }
        }
        image.sprite = SpriteList[i].GetComponent<SpriteRenderer>().sprite;
    }
}
