/*
 * GM screen with a row of tab toggles, each paired by index with a panel, plus buttons for
 * closing, a test login, the log console and keeping the GM button shown. OnCreate wires
 * everything and selects the first tab, an intent can pick another tab through the "showTap"
 * extra, and OnDestroy removes the same listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UIGM : UIBase {

    [SerializeField]
    private Button _btnClose;
    [SerializeField]
    private Button _btnLogin;
    [SerializeField]
    private Button _btnLogConsole;
    [SerializeField]
    private Button _btnAlwaysShowGM;

    [SerializeField]
    private Toggle[] _toggles;
    [SerializeField]
    private GameObject[] _pannels;

    public override void OnCreate()
    {
        base.OnCreate();
        _btnClose.onClick.AddListener(OnCloseClick);
        _btnLogin.onClick.AddListener(OnBtnLoginClick);
        _btnLogConsole.onClick.AddListener(OnBtnLogConsole);
        _btnAlwaysShowGM.onClick.AddListener(OnBtnAwaysShowGMClick);
        for(int i = 0; i < _toggles.Length; i++)
        {
            _toggles[i].onValueChanged.AddListener(OnToggleValueChanged);
        }
        // Setting isOn raises onValueChanged when the value actually changes, and that runs the
        // panel sync below.
        _toggles[0].isOn = true;
    }
    protected override void GetIntentHandle(UIIntent intent)
    {
        if (intent.ExistExtra("showTap"))
        {
            int index = (int)intent.GetExtra("showTap");
            // Out-of-range indexes are ignored: with 3 toggles, showTap 3 or -1 leaves the current
            // tab as it is.
            if (index >= 0 && index < _toggles.Length)
            {
                _toggles[index].isOn = true;
            }
        }
    }
    public override void OnDestroy()
    {
        base.OnDestroy();
        _btnClose.onClick.RemoveListener(OnCloseClick);
        _btnLogin.onClick.RemoveListener(OnBtnLoginClick);
        _btnLogConsole.onClick.RemoveListener(OnBtnLogConsole);
        _btnAlwaysShowGM.onClick.RemoveListener(OnBtnAwaysShowGMClick);
        for (int i = 0; i < _toggles.Length; i++)
        {
            _toggles[i].onValueChanged.RemoveListener(OnToggleValueChanged);
        }
    }
    public override void OnBackPressed()
    {
        OnCloseClick();
    }

    void OnCloseClick()
    {
        // _handelAble lets only the first close request through, so repeated taps or back presses
        // don't close the screen twice.
        if (_handelAble)
        {
            _handelAble = false;
            UIManager.Instance.CloseUI(this);
        }
    }
    void OnToggleValueChanged(bool isOn)
    {
        // Off events are ignored. When a toggle turns on, every panel is set to match its toggle
        // by index, so _pannels needs at least as many entries as _toggles.
        if (isOn)
        {
            for (int i = 0; i < _toggles.Length; i++)
            {
                if (_toggles[i].isOn)
                {
                    _pannels[i].SetActive(true);
                }
                else
                {
                    _pannels[i].SetActive(false);
                }
            }
        }
    }
    void OnBtnLoginClick()
    {
        LoginManager.Instance.TestLogin();
    }
    void OnBtnLogConsole()
    {
        ULogConsole.Instance.Log();
    }
    void OnBtnAwaysShowGMClick()
    {
        if(GameController.Instance!=null)
            GameController.Instance.SetGMButton();
    }
}
