/*
 * Shows the exercise topic counter from topic-switch broadcasts and follows the info-visibility
 * broadcast. Listeners are added in OnEnable and removed in OnDisable, so the text shows the last
 * value received while enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

/// <summary>
/// 挑战游戏 - 题目进度
/// </summary>
public class TopicProgress : MonoBehaviour
{
    [SerializeField]
    private Text _txtTopic = null;          //题目文本
    [SerializeField]
    private GameObject _content;            //信息内容显示

    void OnEnable()
    {
        //广播监听
        BroadcastManager.AddListener<int, int>((ushort)EBroadcastType.GAME_EXERCISE_TOPIC_SWITCH, OnTopicSwitch);
        BroadcastManager.AddListener<bool>((ushort)EBroadcastType.GAME_EXERCISE_UI_INFO_SHOW, ShowOrHideInfo); 
    }

    void OnDisable()
    {
        //广播取消监听
        BroadcastManager.RemoveListener<int, int>((ushort)EBroadcastType.GAME_EXERCISE_TOPIC_SWITCH, OnTopicSwitch);
        BroadcastManager.RemoveListener<bool>((ushort)EBroadcastType.GAME_EXERCISE_UI_INFO_SHOW, ShowOrHideInfo);
    }

    /// <summary>
    /// 题目进度切换
    /// </summary>
    void OnTopicSwitch(int currentIndex, int totalCount)
    {
        // The text is optional; without it, topic switches are ignored, but show/hide still works.
        if(_txtTopic != null)
        {
            // The index is shown as sent, with no offset: 3 and 10 display as "题目：3/10".
            _txtTopic.text = string.Format("题目：{0}/{1}", currentIndex, totalCount);
        }
    }

    /// <summary>
    /// 显示/隐藏 信息
    /// </summary>
    void ShowOrHideInfo(bool isShow)
    {
        _content.SetActive(isShow);
    }
}
