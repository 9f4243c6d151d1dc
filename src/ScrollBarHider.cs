/*
 * Shows the scrollbar handle whenever the bar's value changes and hides it after the value has
 * stayed still for more than one second.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollBarHider : MonoBehaviour
{
    [SerializeField] private Scrollbar _bar;
    [SerializeField] private GameObject _handleObj;

    private float _timer;

    void Awake()
    {
        _bar.onValueChanged.AddListener(OnValueChanged);
        _handleObj.SetActive(false);
    }

    void OnDestroy()
    {
        _bar.onValueChanged.RemoveListener(OnValueChanged);
    }

    /// <summary>
    /// The timer advances only while the handle is shown; each value change resets it to zero.
    /// </summary>
    void Update()
    {
        if (_handleObj.activeSelf)
        {
            _timer += Time.deltaTime;
            if (_timer > 1f)
            {
                _handleObj.SetActive(false);
                _timer = 0f;
            }
        }
    }

    private void OnValueChanged(float val)
    {
        _timer = 0f;
        _handleObj.SetActive(true);
    }
}
