/*
 * GM panel that shows the player's level, experience and coins, and offers tools to grant coins
 * through a test-server HTTP call and to wipe local preferences. Values are re-read from
 * ProxyPlayer on every OnEnable, and button callbacks are attached once in Start. A coin grant
 * must pass network, login and input checks before the request is queued, and only the reply
 * changes the local coin total.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityFramework;

public class GMUserInfo : MonoBehaviour {
    [SerializeField]
    private Text _txtGrade;
    [SerializeField]
    private Text _txtExp;
    [SerializeField]
    private CoinDisplayer _coinDisplayer;
    [SerializeField]
    private InputField _addCoinInput;
    [SerializeField]
    private UIButton _addCoinBtn;
    [SerializeField]
    private UIButton _clearLocalDataBtn;

    private bool _isAddListener = false;

    void Start()
    {
        if (!_isAddListener)
        {
            _isAddListener = true;
            _addCoinBtn.SetClickCallback(OnAddCoinClick);
            _clearLocalDataBtn.SetClickCallback(OnBtnClearDataClick);
        }
    }
    void OnEnable()
    {
        _txtExp.text = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.EXP.ToString();
        _txtGrade.text = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.UserLevel.ToString();
        _coinDisplayer.Init(ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal, true);
    }
    void OnDestroy()
    {
        if (_isAddListener)
        {
            _addCoinBtn.RemoveClickCallback(OnAddCoinClick);
            _clearLocalDataBtn.RemoveClickCallback(OnBtnClearDataClick);
            _isAddListener = false;
        }
    }

    void OnAddCoinClick()
    {
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        if (!ProxyPlayer.Instance.IsLogin)
        {
            CommonUtil.ShowToast("请先去登录");
            return;
        }
        int coin = 0;
        // TryParse plus the positive check rejects empty, non-numeric, overflowing, zero and
        // negative input: "50" sends coin=50, while "0", "-3" or "abc" all fall through to the
        // positive-integer toast.
        if (int.TryParse(_addCoinInput.text, out coin) && coin > 0)
        {
            HttpHandle hh = new HttpHandle(ConfigManager.Instance.HttpURLHead_Test_External + "r=api&m=info&ac=getCoinOnTestServer&v=1.0.0&client=android&uid=" + ProxyPlayer.Instance.CurrentUserInfo.Id + "&coin=" + coin.ToString(), (HttpHandle handleCallback) =>
            {
                if(handleCallback!=null)
                    Debug.Log("增加金币回调："+handleCallback.Result);
                // The reply goes through CmdRequestData.Decode before JSON parsing, and the
                // server's coin_total replaces the local total rather than being added to it.
                Hashtable json = MiniJSON.jsonDecode(CmdRequestData.Decode(handleCallback.Result)) as Hashtable;
                Hashtable table = HashtableUtility.GetHashtableValue(json, "data");
                if (table != null)
                {
                    int currentCoin = HashtableUtility.GetSafeIntValue(table, "coin_total", 0);
                    if (currentCoin >= 0)
                    {
                        ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal = currentCoin;

                        CommonUtil.ShowToast("增加金币" + coin);
                    }
                }
                else
                {
                    // This toast appears only when the data object is missing; a data table with a
                    // negative coin_total leaves the total unchanged and shows no toast.
                    CommonUtil.ShowToast("增加金币失败");
                }
            });
            NetworkManager.Instance.HttpAction(hh);
            // The field is cleared right after queuing, before any reply arrives; the success
            // toast still uses the coin value the lambda captured.
            _addCoinInput.text = null;
        }
        else
        {
            CommonUtil.ShowToast("请输入正整数");
        }
    }
    void OnBtnClearDataClick()
    {
        // All saved preferences are erased and flushed before the application is finished.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        CommonUtil.FinishApplication();
    }
}
