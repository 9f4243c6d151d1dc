/*
 * Shows the exercise game's HP as a row of icons cloned from a prefab. HP-change broadcasts swap
 * each icon between the full and lost sprites, and info-visibility broadcasts show or hide the
 * row. Listeners are added in OnEnable and removed in OnDisable, so a disabled displayer misses
 * updates and keeps its last state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using System.Collections.Generic;

/// <summary>
/// 挑战游戏 - HP 显示
/// </summary>
public class HPDisplayer : MonoBehaviour
{
    [SerializeField]
    private Sprite _hpImg = null;            //HP图片
    [SerializeField]
    private Sprite _hpGoneImg = null;          //损失的HP图片
    [SerializeField]
    private Image _itemPrefab = null;          //单个信息预制体
    [SerializeField]
    private RectTransform _content = null;     //内容

    /// <summary>
    /// Icons in display order; icon i shows as full while i is below the current HP.
    /// </summary>
    private List<Image> _imgHP = new List<Image>();

    /// <summary>
    /// Builds the initial HP_INIT icons once, before any HP broadcast is handled.
    /// </summary>
    void Awake()
    {
        //初始化HP
        InitTotalHPCount(ExerciseGame.HP_INIT);

    }

    void OnEnable()
    {
        //广播监听
        BroadcastManager.AddListener<int>((ushort)EBroadcastType.GAME_EXERCISE_HP_CHANGE, OnHPChange);
        BroadcastManager.AddListener<bool>((ushort)EBroadcastType.GAME_EXERCISE_UI_INFO_SHOW, ShowOrHideInfo); 
    }

    void OnDisable()
    {
        //广播取消监听
        BroadcastManager.RemoveListener<int>((ushort)EBroadcastType.GAME_EXERCISE_HP_CHANGE, OnHPChange);
        BroadcastManager.RemoveListener<bool>((ushort)EBroadcastType.GAME_EXERCISE_UI_INFO_SHOW, ShowOrHideInfo);
    }

    #region public method

    /// <summary>
    /// 初始化总HP数量
    /// </summary>
    public void InitTotalHPCount(int count)
    {
        //清掉原来的
        for (int i = 0; i < _imgHP.Count; i++)
        {
            // Earlier icons are destroyed so that calling this again rebuilds the row instead of
            // adding to it.
            Destroy(_imgHP[i].gameObject);
        }
        _imgHP.Clear();

        for (int i = 0; i < count; i++)
        {
            Image clone = Instantiate(_itemPrefab);
            // Passing false keeps the prefab's local size and scale under the layout container.
            clone.transform.SetParent(_content, false);
            // Clones copy the prefab's active state, so each one is activated explicitly.
            clone.gameObject.SetActive(true);

            _imgHP.Add(clone);
        }

        //拉伸框
        HorizontalLayoutGroup layoutGroup = _content.GetComponent<HorizontalLayoutGroup>();
        if (layoutGroup != null)
        {
            // Width is the padding plus the item widths plus the gaps between items; for example,
            // padding 10+10, three 50-wide icons and spacing 5 give 20+150+10 = 180.
            float width = layoutGroup.padding.left + layoutGroup.padding.right + _imgHP.Count *  _itemPrefab.rectTransform.sizeDelta.x +
                        (_imgHP.Count - 1) * layoutGroup.spacing;
            _content.sizeDelta = new Vector2(width, _content.sizeDelta.y);
        }
    }

    #endregion

    /// <summary>
    /// 当HP发生改变
    /// </summary>
    void OnHPChange(int hp)
    {
        // With 3 icons and hp 2, the first two show full and the third shows lost; hp 0 or less
        // shows all lost, and hp at or above the count shows all full.
        for (int i = 0; i < _imgHP.Count; i++)
        {
            if (i < hp)
            {
                _imgHP[i].sprite = _hpImg;
            }
            else
            {
                _imgHP[i].sprite = _hpGoneImg;
            }
        }
    }

    /// <summary>
    /// 显示/隐藏 信息
    /// </summary>
    void ShowOrHideInfo(bool isShow)
    {
        _content.gameObject.SetActive(isShow);
    }
}
