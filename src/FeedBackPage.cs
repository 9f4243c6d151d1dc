/*
 * Runs the feedback screen: topic buttons open a web view, contact buttons copy text, and submit
 * mails the typed feedback with device and user details through SmtpClient. Submit shows the
 * loading panel and calls SendMail a second later. SendMail starts a 30-second timeout coroutine
 * and sends asynchronously. The completion event only records the outcome in _sendState, and
 * FixedUpdate turns it into the success or failure UI and stops the timeout. Cancel, or back while
 * loading, stops the pending invoke, the send and the timeout.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Mail;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class FeedBackPage : MonoBehaviour
{
    [SerializeField] UIButton _btnAboutSale;
    [SerializeField] UIButton _btnAboutLogin;
    [SerializeField] UIButton _btnAboutUse;
    [SerializeField] UIButton _btnWechat;
    [SerializeField] UIButton _btnGZH;
    [SerializeField] UIButton _btnPhone;
    [SerializeField] UIButton _btnSubmit;
    [SerializeField] UIButton _btnCancel;
    [SerializeField] InputField _inputContact;
    [SerializeField] InputField _inputEmail;
    [SerializeField] Text _txtCount;
    [SerializeField] GameObject _pen;
    [SerializeField] GameObject _loadingPannel;
    private bool _isAddListener;
    /// <summary>
    /// Set from the moment a mail is built until it succeeds, fails or is cancelled. SendMail
    /// builds nothing while it is set, and outcomes arriving after it is cleared are ignored.
    /// </summary>
    private bool _mailSent;
    /// <summary>
    /// Handed from SendCompletedCallback to FixedUpdate, which resets it to None before acting so
    /// each outcome is handled once.
    /// </summary>
    private SendState _sendState;
    /// <summary>
    /// True while SendAsync is outstanding, so Cancel calls SendAsyncCancel only when there is a
    /// send to cancel.
    /// </summary>
    private bool isSending;
    SmtpClient mailClient = new SmtpClient(ConfigManager.Instance.MailHost);
    
    private void Awake()
    {
        if (!_isAddListener)
        {
            _isAddListener = true;
            _btnAboutSale.SetClickCallback(OnBtnAboutSaleClick);
            _btnAboutLogin.SetClickCallback(OnBtnAboutLoginClick);
            _btnAboutUse.SetClickCallback(OnBtnAboutUseClick);
            _btnWechat.SetClickCallback(OnBtnWechatClick);
            _btnPhone.SetClickCallback(OnBtnPhoneClick);
            _btnGZH.SetClickCallback(OnBtnGZHClick);
            _btnSubmit.SetClickCallback(OnBtnSubmitClick);
            _btnCancel.SetClickCallback(OnBtnCancelClick);
            _inputEmail.onValueChanged.AddListener(OnInputEmailValueChanged);
            mailClient.SendCompleted += new SendCompletedEventHandler(SendCompletedCallback);
            BroadcastManager.AddListener((ushort)BroadcastType.OnBackPressed, OnBackPressed);
        }
    }
    private void OnDestroy()
    {
        if (_isAddListener)
        {
            _btnAboutSale.RemoveClickCallback(OnBtnAboutSaleClick);
            _btnAboutLogin.RemoveClickCallback(OnBtnAboutLoginClick);
            _btnAboutUse.RemoveClickCallback(OnBtnAboutUseClick);
            _btnWechat.RemoveClickCallback(OnBtnWechatClick);
            _btnPhone.RemoveClickCallback(OnBtnPhoneClick);
            _btnGZH.RemoveClickCallback(OnBtnGZHClick);
            _btnSubmit.RemoveClickCallback(OnBtnSubmitClick);
            _btnCancel.RemoveClickCallback(OnBtnCancelClick);
            _inputEmail.onValueChanged.RemoveListener(OnInputEmailValueChanged);
            BroadcastManager.RemoveListener((ushort)BroadcastType.OnBackPressed, OnBackPressed);
            _isAddListener = false;
        }
    }
    private void OnEnable()
    {
        Refresh();
    }

    private void OnBackPressed()
    {
        if (gameObject.activeSelf)
        {
            // While the loading panel shows, back acts as Cancel instead of leaving the page.
            if (_loadingPannel.activeSelf)
            {
                OnBtnCancelClick();
                return;
            }
            UIManager.Instance.OpenUI(EUITYPE.MainMenu, (ui) =>
            {
                UIManager.Instance.CloseUI(EUITYPE.Setting);
            });
        }
    }
    private void Refresh()
    {
        _inputEmail.text = "";
        _inputContact.text = "";
        _loadingPannel.SetActive(false);
    }
    /// <summary>
    /// Content is the feedback text. The pen hint shows only while it is empty, and the counter
    /// shows its length; "abc" hides the pen and shows 3.
    /// </summary>
    private void OnInputEmailValueChanged(string content)
    {
        int count = content.Length;
        _pen.SetActive(count <= 0);
        _txtCount.text = count.ToString();
    }
    
    private void OnBtnAboutSaleClick()
    {
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        OpenQuestionH5("0");
    }
    private void OnBtnAboutLoginClick()
    {
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        OpenQuestionH5("1");
    }
    private void OnBtnAboutUseClick()
    {
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        OpenQuestionH5("2");
    }
    /// <summary>
    /// Appends the topic as a tab query plus a hash route. The three topic buttons pass 0, 1 and 2
    /// after a network check.
    /// </summary>
    private void OpenQuestionH5(string type)
    {
        string url = ProxyNetData.Instance.GetQuestionUrl() + "tab=" + type + "#/";
        DeviceEventHandle.Instance.CallFunction("ShowWebView", url, "");
    }
    private void OnBtnWechatClick()
    {
        DeviceEventHandle.Instance.CopyTextToClipboard("10000000000");
        CommonUtil.ShowToast("已复制微信客服到剪贴板");
    }
    private void OnBtnPhoneClick()
    {
        DeviceEventHandle.Instance.CopyTextToClipboard("400 000 0000");
        CommonUtil.ShowToast("已复制客服电话到剪贴板");
    }
    private void OnBtnGZHClick()
    {
        DeviceEventHandle.Instance.CopyTextToClipboard("示例公众号");
        CommonUtil.ShowToast("已复制微信公众号到剪贴板");
    }
    
    private void OnBtnSubmitClick()
    {
        if (_inputEmail.text.Length < 3)
        {
            CommonUtil.ShowToast("请输入3-100字哦！");
            return;
        }
        if (!CmdNetStageWarring.CheckNetStage())
        {
            CmdNetStageWarring.ShowNoneNetWorkToast();
            return;
        }
        _loadingPannel.SetActive(true);
        // Invoking by name lets OnBtnCancelClick find it with IsInvoking and drop it during the
        // one-second delay.
        Invoke("SendMail", 1);
    }
    private void OnBtnCancelClick()
    {
        if (IsInvoking("SendMail"))
        {
            CancelInvoke("SendMail");
        }
        if (isSending)
        {
            mailClient.SendAsyncCancel(); 
        }
        StopCoroutine("WaitToTimeout");
        _loadingPannel.SetActive(false);
        // With _mailSent cleared, a late completion for the cancelled send is ignored.
        _mailSent = false;
        isSending = false;
    }
    private void SendMail()
    {
        // It is started by name so StopCoroutine("WaitToTimeout") can stop it. It runs even when
        // the guard below skips sending.
        StartCoroutine("WaitToTimeout", 30);
        if (!_mailSent)
        {
            _mailSent = true;
            string deviceId = DeviceEventHandle.Instance.GetDeviceUUID();
            // Lists the contact field, feedback text, device brand, model and OS, app version,
            // user ID or a guest label when empty, device code, channel and header info.
            string body = "\r数学" + "\n\n\r联系方式：" + _inputContact.text + "\n\r反馈：" + _inputEmail.text + "\n\r手机标识："
                      + DeviceManager.Instance.CurrentDevice.Brand + " " + DeviceManager.Instance.CurrentDevice.Model
                      + "\n\r操作系统：" + DeviceManager.Instance.CurrentDevice.OSVersion
                      + "\n\rapp版本号：V" + Application.version
                      + "\n\r用户ID：" + (string.IsNullOrEmpty(ProxyPlayer.Instance.CurrentUserInfo.Id) ? "游客" : ProxyPlayer.Instance.CurrentUserInfo.Id)
                      + "\n\r设备码：" + deviceId +
                      "\n\r渠道：" + ConfigManager.Instance.Channel + ProxyNetData.Instance.GetHeaderInfo();

            mailClient.Port = ConfigManager.Instance.MailPort;
            mailClient.EnableSsl = ConfigManager.Instance.MailSsl;
            mailClient.UseDefaultCredentials = false;
            // .NET applies Timeout (ms) to SendAsync as well, so 1 failed every send; the page's own wait is 30 s.
            mailClient.Timeout = 30000;
            mailClient.Credentials = new System.Net.NetworkCredential(ConfigManager.Instance.MailUser, ConfigManager.Instance.MailPassword);
            MailMessage mail = new MailMessage(new MailAddress("feedback-sender@mail.example"), new MailAddress("feedback-inbox@mail.example"));
            mail.Body = body;//邮件内容
            mail.BodyEncoding = System.Text.Encoding.UTF8;//邮件的编码
            mail.Subject = "数学-意见反馈";//邮件主题内容
            mail.SubjectEncoding = System.Text.Encoding.UTF8;//邮件主题内容的编码

            Debug.Log("邮件发送开始");
            // The second argument returns as e.UserState in SendCompletedCallback.
            mailClient.SendAsync(mail, "feedback-sender@mail.example");
            isSending = true;
        }
    }
    private void OnSendSuccess()
    {
        if (_mailSent)
        {
            // Refresh clears both inputs and hides the loading panel.
            Refresh();   
            CommonUtil.ShowToast("提交成功,感谢你的反馈！");
            StopCoroutine("WaitToTimeout");
            _mailSent = false;
        }
    }
    private void OnSendFailed()
    {
        if (_mailSent)
        {
            _loadingPannel.SetActive(false);
            CommonUtil.ShowToast("提交失败.......");
            StopCoroutine("WaitToTimeout");
            _mailSent = false;
        }
    }
    private void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
    {
        string token = (string)e.UserState;
        if (_mailSent)
        {
            // A cancelled send without an error sets no state, which leaves the UI to
            // OnBtnCancelClick.
            if (e.Cancelled == false && e.Error == null)
            {
                Debug.Log("邮件发送成功");
                _sendState = SendState.Success;
            }
            else if (e.Error != null)
            {
                _sendState = SendState.Failed;
                Debug.Log("邮件发送失败");
            }
        }
        isSending = false;
    }
    private IEnumerator WaitToTimeout(float time)
    {
        yield return new WaitForSeconds(time);
        // Acts only while the panel is still shown, meaning no result or cancel has hidden it yet.
        if (_loadingPannel.activeSelf)
        {
            _loadingPannel.SetActive(false);
            isSending = false;
            CommonUtil.ShowToast("超时");
        }
    }
    private void FixedUpdate()
    {
        // Runs the result handlers from Unity's loop instead of inside the mail client's event.
        if (_mailSent)
        {
            if (_sendState == SendState.Success)
            {
                _sendState = SendState.None;
                OnSendSuccess();
            }
            else if (_sendState == SendState.Failed)
            {
                _sendState = SendState.None;
                OnSendFailed();
            }
        }
    }
}
