/*
 * Shows star progress as a row of slots, each showing either a dot or a star, and animates a star
 * flying into the next slot. Init creates or reuses slot items, sizes the container, sets the
 * default start point near the bottom centre of the game camera's view and clears the count.
 * SetCount fills slots directly without animation. ShowStarGetAnima raises the count, capped at
 * the number of slots, starts a coroutine and returns its total length of 1.8 s. OnDestroy unloads
 * the audio data of the three clips.
 */
using UnityEngine;
using UnityFramework;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 星星进度
/// </summary>
public class StarProgress : MonoBehaviour
{
    [SerializeField]
    private StarProgressItem _itemPrefab = null;                //单个信息预制体
    [SerializeField]
    private RectTransform _container = null;             //星星容器
    [SerializeField]
    private Transform _star = null;                     //星星
    [SerializeField]
    private Transform _starGetAnima = null;             //获得星星的动画
    [SerializeField]
    private AudioClip _audioStarShow = null;            //星星升起
    [SerializeField]
    private AudioClip _audioStarFly = null;             //星星飞行
    [SerializeField]
    private AudioClip _audioStarGet = null;             //星星获取

    private Vector3 _defaultStarPos;                        //默认星星起始位置
    private List<StarProgressItem> _items;
    /// <summary>
    /// Number of earned stars; the animation targets slot _currentStarCnt - 1 after the count is
    /// raised.
    /// </summary>
    private int _currentStarCnt;

    void OnDestroy()
    {
        //卸载音效资源
        if(_audioStarShow != null)
        {
            _audioStarShow.UnloadAudioData();
            _audioStarShow = null;
        }
        if(_audioStarFly != null)
        {
            _audioStarFly.UnloadAudioData();
            _audioStarFly = null;
        }
        if(_audioStarGet != null)
        {
            _audioStarGet.UnloadAudioData();
            _audioStarGet = null;
        }
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="totalCnt">星星总个数</param>
    public void Init(int totalCnt)
    {
        // The list survives across Init calls; slots are never destroyed, and extra ones are only
        // hidden.
        if(_items == null)
        {
            _items = new List<StarProgressItem>();
        }
        
        // With 5 existing slots and totalCnt 3, create is -2, so nothing is made and slots 3 and 4
        // are hidden.
        int create = totalCnt - _items.Count;
        if(totalCnt > _items.Count)
        {
            for (int i = 0; i < create; i++)
            {
                StarProgressItem clone = Instantiate(_itemPrefab, _container);
                _items.Add(clone);
            }
        }

        for (int i = 0; i < _items.Count; i++)
        {
            _items[i].gameObject.SetActive(i < totalCnt);
        }

        //拉伸框
        _container.sizeDelta = new Vector2(_itemPrefab.RectTransform.sizeDelta.x * totalCnt, _container.sizeDelta.y);
        // The flying star and the burst effect stay hidden until an animation runs.
        _star.gameObject.SetActive(false);
        _starGetAnima.gameObject.SetActive(false);

        //设置默认的星星产生位置
        Vector3 pos = GameController.Instance.GameSceneCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.0f));
        // Viewport (0.5, 0) is the bottom centre of the camera view; the start is raised 1.4 world
        // units and z is set to 0.
        _defaultStarPos = pos + new Vector3(0, 1.4f);
        _defaultStarPos.z = 0f;

        SetCount(0);
    }

    /// <summary>
    /// 设置数量
    /// </summary>
    public void SetCount(int count)
    {
        // Returns without effect if Init has not yet created the list.
        if(_items == null)
        {
            return;
        }

        _currentStarCnt = count;
        for (int i = 0; i < _items.Count; i++)
        {
            // With a count of 2 and 5 slots, slots 0 and 1 show stars and slots 2 to 4 show dots.
            if(i < count)
            {
                _items[i].Dot.SetActive(false);
                _items[i].Star.SetActive(true);
            }
            else
            {
                _items[i].Star.SetActive(false);
                _items[i].Dot.SetActive(true);
            }
        }
    }

    /// <summary>
    /// 显示星星得到动画
    /// </summary>
    /// <returns>时间：s</returns>
    public float ShowStarGetAnima()
    {
        return ShowStarGetAnima(_defaultStarPos);
    }

    /// <summary>
    /// 显示星星得到动画
    /// </summary>
    /// <param name="startPos">星星出发位置</param>
    /// <returns>时间：s</returns>
    public float ShowStarGetAnima(Vector3 startPos)
    {
        _currentStarCnt++;
        // Stars beyond the number of slots are not counted; the animation then targets the last
        // slot again.
        if (_currentStarCnt > _items.Count)
        {
            _currentStarCnt = _items.Count;
        }
        StartCoroutine(IE_StarGetAnima(startPos));

        // Equals the coroutine's waits: 1 s for the pop-in, 0.5 s for the flight and 0.3 s for the
        // burst, 1.8 s in total.
        return 0.5f + 0.3f + 1.0f;
    }

    /// <summary>
    /// 显示星星得到动画 协程
    /// </summary>
    IEnumerator IE_StarGetAnima(Vector3 startPos)
    {
        // Because the count is capped at the number of slots, both branches give _currentStarCnt -
        // 1.
        int index = _currentStarCnt < _items.Count? _currentStarCnt - 1 : _items.Count - 1;
        // The target is read once at the start; if the slot moves later, the star still flies to
        // the old position.
        Vector3 targetPos = _items[index].RectTransform.position;

        //星星显示在出发位置
        _star.position = startPos;
        _star.gameObject.SetActive(true);

        //缩放显示
        _star.DOScale(new Vector3(3f, 3f, 3f), 0.7f).SetEase(Ease.OutBack);
        // The star pops in from the start position, growing to 3 times its size with an overshoot
        // over 0.7 s.
        AudioManager.Instance.PlaySound(_audioStarShow, true, 1, null);
        // The 1 s wait covers the 0.7 s pop-in plus a short hold before the flight.
        yield return new WaitForSeconds(1);

        //移向目标位置
        AudioManager.Instance.PlaySound(_audioStarFly, false, 1, null);
        // The star shrinks to nothing while it flies, over the same 0.5 s, so it vanishes as it
        // arrives.
        _star.DOScale(Vector3.zero, 0.5f);
        _star.DOMove(targetPos, 0.5f);

        //等待显示 星星碰撞效果
        yield return new WaitForSeconds(0.5f);

        // The slot is emptied while the burst plays, and its star appears only after the 0.3 s
        // effect.
        _items[_currentStarCnt - 1].Dot.SetActive(false);
        _items[_currentStarCnt - 1].Star.SetActive(false);
        _star.gameObject.SetActive(false);
        _starGetAnima.position = targetPos;
        _starGetAnima.gameObject.SetActive(true);
        
        AudioManager.Instance.PlaySound(_audioStarGet, false, 1, null);
        yield return new WaitForSeconds(0.3f);
        _items[_currentStarCnt - 1].Star.SetActive(true);
        _starGetAnima.gameObject.SetActive(false);
    }
}
