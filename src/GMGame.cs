/*
 * GM panel section that reads a topic number from an input field, broadcasts it as Gm_Gotopic and
 * then closes the GM screen. The click listener is attached in OnEnable and detached in OnDisable,
 * and _isAddListener keeps it from being added twice.
 */
using UnityEngine;
using UnityFramework;
using UnityEngine.UI;

public class GMGame : MonoBehaviour {
    [SerializeField]
    private InputField _topicIndexInput;
    [SerializeField]
    private Button _btnGotoTopic;


    private bool _isAddListener = false;

    void OnEnable()
    {
        if (!_isAddListener)
        {
            _isAddListener = true;
            _btnGotoTopic.onClick.AddListener(OnBtnGotoTopicClick);
        }
    }
    void OnDisable()
    {
        if (_isAddListener)
        {
            _btnGotoTopic.onClick.RemoveListener(OnBtnGotoTopicClick);
            _isAddListener = false;
        }
    }

    void OnBtnGotoTopicClick()
    {
        // Only emptiness is checked here; int.Parse throws on text such as "abc", and then neither
        // the broadcast nor the close runs.
        if (!string.IsNullOrEmpty(_topicIndexInput.text))
        {
            BroadcastManager.Broadcast((ushort)EBroadcast.Gm_Gotopic, int.Parse(_topicIndexInput.text));
            UIManager.Instance.CloseUI(EUITYPE.GM);
        }
    }
}
