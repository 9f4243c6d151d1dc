//***********************************************************
//功能:相关数据定义
//***********************************************************
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds app-wide constant text and resource names plus two lookup helpers; being const, each value
/// is compiled into the code that reads it, so an edit takes effect only where that code is
/// rebuilt.
/// </summary>
public static class DataDef
{
    //---------------------------游戏名-------------------------------
    public const string APP_NAME = "猫小帅数学";

    //-------------------------------初始化字符串----------------------------
    public const string LESSON_IMG_NAME = "UI_TeachLevel_LessonImg_";

    /// <summary>
    /// Like the lesson prefix above, these end in an underscore, so a caller appends a suffix to
    /// form the full image name.
    /// </summary>
    public const string EXERCISE_IMG_NAME = "UI_ExerciseImg_";

    public const string GRADE_IMG_NAME = "UI_Grade_";

    //-----------------------------通用语音-----------------------------------
    public const string AUDIO_PATH_UIBUTTON = "Audio/ClickUIBtn";
    /// <summary>
    /// Audio paths are resource-relative with no extension, and AUDIO_NAME_UIBUTTON is the bare
    /// name of the same click clip; GameBackButton keeps its own copy of the click path, so
    /// renaming the clip means changing both.
    /// </summary>
    public const string AUDIO_PATH_COMMONBGM = "Audio/CommonBgm";
    public const string AUDIO_NAME_UIBUTTON = "ClickUIBtn";

    //-----------------------------题目数量--------------------------------
    public const int TOTAL_TOPIC_COUNT = 1218;

    //-----------------------------第三方packagename--------------------------------
    public const string PACKAGE_NAME_WECHAT = "com.tencent.mm";  //微信
    /// <summary>
    /// Android package identifiers of third-party apps; they only work if they match the installed
    /// packages' ids exactly.
    /// </summary>
    public const string PACKAGE_NAME_QQ = "com.tencent.mobileqq";  //QQ
    public const string PACKAGE_NAME_LIA = "com.eg.android.AlipayGphone";  //支付宝

    //-----------------------------基础信息--------------------------------
    public const string CONTACT_WECHAT = "13800000000";  //微信
    /// <summary>
    /// Plain text values that pair with the TOAST_COPY_* messages below, which report that the
    /// matching value was copied.
    /// </summary>
    public const string CONTACT_PHONE = "400 000 0000";   //电话
    public const string CONTACT_GZH = "猫小帅乐园";  //公众号

    public const string NICK_DEFAULT = "小宝贝";
    public const string SEX_BOY = "小王子";
    public const string SEX_GIRL = "小公主";

    public const string LOGIN_TYPE_WECHAT = "已微信登录";
    public const string LOGIN_TYPE_QQ = "已QQ登录";
    public const string LOGIN_TYPE_MOBILE = "已手机登录";
    public const string LOGIN_TYPE_HUAWEI = "已华为登录";

    public const string SETTING_BIND = "已绑定";
    public const string SETTING_CHOOSE_BIRTHDAY = "请选择生日";
    public const string DUE_LABEL_FORVERVIP = "课程期限：永久有效";
    /// <summary>
    /// Meant for string.Format with a DateTime, whose custom pattern gives a four-digit year, then
    /// two-digit month and day, separated by dots.
    /// </summary>
    public const string DUE_LABEL = "课程期限：{0:yyyy.MM.dd}到期，请注意续期";
    public const string SETTING_REPORT_PASSLEVEL = "完成了{0}个课时";
    /// <summary>
    /// The count is wrapped in a Unity rich-text color tag, so it shows colored only in a text
    /// component with rich text enabled and shows the raw tag otherwise.
    /// </summary>
    public const string SETTING_REPORT_EXERCISEGAME = "已强化<color=#FF3533>{0}</color>次";
    /// <summary>
    /// Takes two arguments, e.g. string.Format(TOPIC_INDEX, 3, 10) ends in 3/10.
    /// </summary>
    public const string TOPIC_INDEX = "题目：{0}/{1}";
    public const string LEVEL = "Lv:";
    public const string COUPON_TITLE_1 = "我的优惠券";
    public const string COUPON_TITLE_2 = "可用优惠券";
    public const string USABLE = "可使用";
    public const string UN_USABLE = "不可使用";
    public const string COUPON_TIP_1 = "暂无可用优惠券";
    public const string COUPON_TIP_2 = "不使用优惠券";
    public const string FREE_MODULE_NAME = "一起来玩吧";

    //----------------------------tip help-----------------------------------
    public const string TIP_SETTING_HELP_REST_TIME = "达到使用时长，猫小帅会帮您提醒宝宝休息，5分钟内无法继续使用数学功能";
    public const string TIP_SETTING_HELP_PLAY_TIMES = "关卡数学习完成后，猫小帅将提醒宝宝明天再来学习，第二天才可继续使用核心课程功能";
    public const string TIP_SETTING_HELP_AUDIO_SWITCH = "点击可关闭除课程学习外过程中的其他音效";
    public const string TIP_SETTING_HELP_OPERATION_NET_SWITCH = "流量下载开启后，4G/5G网络时下载将不再进行提示";
    public const string TIP_SETTING_HELP_RESTORE_RES = "资源检查可帮助恢复课程的正常使用哦~";

    //----------------------------绑定手机号-----------------------------------
    public const string TIME_SECOND = "秒";
    public const string TIP_BIND_PHONE_GETCODE = "获取验证码";
    public const string TIP_BIND_PHONE_TITLE = "绑定手机号";
    public const string TIP_BIND_PHONE = "绑定后，可使用手机号登录学习";
    public const string TIP_BIND_PHONE_BTN = "确定绑定";

    public const string TIP_UNBIND_PHONE_TITLE = "解除绑定";
    public const string TIP_UNBIND_PHONE = "解绑后，可使用初始登录账号登录学习";
    public const string TIP_UNBIND_PHONE_BTN = "解除绑定";
    public const string TIP_UNBIND_PHONE_CHECK = "是否确认解除绑定？\n解绑后，可使用初始登录账号登录学习";

    //----------------------------支付字段-----------------------------------
    public const string PAY_ORIGIN_PRICE = "（原价：{0}）";
    /// <summary>
    /// Two rich-text color spans, label then amount; {0} follows the currency sign, so pass the
    /// amount without one.
    /// </summary>
    public const string PAY_CODE_PRICE = "<color=#4B4B4B>支付金额：</color><color=#FF5555>¥{0}</color>";

    //----------------------------toast-----------------------
    public const string TOAST_PAY_NOT_INSTALL_LIA = "您未安装支付宝，请选择其他方式支付";
    public const string TOAST_PAY_NOT_INSTALL_WXINTER = "您未安装微信，请选择其他方式支付";

    public const string TIP_PAY_RESTORE_NONE = "未购买该课程，是否购买？";
    public const string TIP_PAY_RESTORE_SUCCESS = "恢复购买成功";
    public const string TIP_PAY_RESTORE_FAIL = "恢复购买时发生问题请重试";
    public const string TIP_PAY_EXPIRE = "您购买的课程已到期\n赠送您一张课程优惠券";
    public const string TIP_PAY_EXPIRE_GUEST = "您购买的课程已到期\n请注意续期哦";

    //-----------------------------游戏开发通知-----------------------
    public const string TOAST_COMING_SOON = "正在努力开发中~";

    public const string TOAST_COPY_WECHAT = "已复制微信客服到剪贴板";
    public const string TOAST_COPY_PHONE = "已复制客服电话到剪贴板";
    public const string TOAST_COPY_GZH = "已复制微信公众号到剪贴板";

    /// <summary>
    /// The message names a 3 to 100 character range, so the length check that shows it must use the
    /// same limits for the text to stay true.
    /// </summary>
    public const string TOAST_SEND_EMAIL_LENGTH_LIMIT = "请输入3-100字哦！";
    public const string TOAST_SEND_EMAIL_SUCCESS = "提交成功,感谢你的反馈！";
    public const string TOAST_SEND_EMAIL_FAIL = "提交失败.......";
    public const string TOAST_SEND_EMAIL_TIMEOUT = "超时";

    public const string TOAST_NONE_NET = "网络连接失败，请重试";
    public const string TOAST_OPERATION_NET = "您正在使用运营商网络";

    public const string TOAST_SAVE_USERINFO_NICK = "昵称不能为空";
    public const string TOAST_SAVE_USERINFO_NICK_OK = "昵称需审核通过后才能显示";
    public const string TOAST_SAVE_OK = "保存成功";

    public const string TOAST_NOT_INSTALL_WECHAT = "请安装微信客户端";
    public const string TOAST_NOT_INSTALL_QQ = "请安装QQ客户端";

    public const string TOAST_NO_ACTIVITY = "当前没有活动哦!";

    //-----------------------------提示--------------------
    public const string TIP_BTN_OK = "确定";
    public const string TIP_BTN_OK1 = "好的";
    public const string TIP_BTN_CANCEL = "取消";
    public const string TIP_BTN_CONTINUE = "继续";
    public const string TIP_BTN_TRY_AGAIN = "重试";
    public const string TIP_BTN_LOGIN = "登录";
    public const string TIP_BTN_KNOW = "知道了";
    public const string TIP_BTN_START_GAME = "开始游戏";
    public const string TIP_BTN_NOT_SAVE = "不保存";
    public const string TIP_BTN_SEE = "立即查看";
    public const string TIP_BTN_UPGRADE = "立即升级";
    public const string TIP_BTN_BUYNOW = "立即购买";
    public const string TIP_BTN_BUY = "购买";

    /// <summary>
    /// Texts with \n or \r\n break lines inside the dialog, so keep the breaks when editing or the
    /// layout shifts.
    /// </summary>
    public const string TIP_DEBUGMODE = "您的设备开启了调试模式，暂无法使用app，请关闭“调试模式”后重启app";
    public const string TIP_ROOT = "您的设备已开启root权限\n为了能正常使用，建议您\n关闭root权限";
    public const string TIP_DOWNLOAD_APK_FAIL = "更新不成功\n请检查网络是否正常哦~";
    public const string TIP_DOWNLOAD_APK_NET_TITLE = "流量提示!";
    public const string TIP_DOWNLOAD_APK_NET = "当前为非WiFi网络环境，更新下载可能产生费用，建议连接WiFi后下载。";
    public const string TIP_DOWNLOAD_APK_NET_BTN = "继续下载";

    public const string TIP_GUEST_LOGIN_TITLE = "建议您使用登录";
    public const string TIP_GUEST_LOGIN = "   1.保存学习进度\n   2.手机/平板多设备共享，方便使用";
    public const string TIP_GUEST_LOGIN_BTN = "继续试玩";

    public const string TIP_QUIT_APP = "确定退出{0}吗？";
    public const string TIP_QUIT_TEACH_GAME = "确定退出学习吗？\n退出后本次学习记录可能会丢失哦";
    public const string TIP_NONE_NET = "网络连接不通畅\r\n请检查网络";
    public const string TIP_NONE_NET1 = "网络连接不通畅\r\n请退出重试";

    public const string TIP_MOBILE_NET = "您正在使用运营商网络\n是否继续使用？";

    public const string TIP_LOGOUT_TITLE = "退出登录";
    public const string TIP_LOGOUT = "账号退出后学习进度将无法同步\n确定退出吗？";

    public const string TIP_AD_UNLOGIN = "账号未登录，请登录后参与";
    public const string TIP_LOGIN_TITLE = "登录提示";
    public const string TIP_LOGIN_UNLOGIN = "为了学习进度保存和多设备共享\n请先登录哦";
    public const string TIP_LOGIN_DEVICEDIFF = "您的账号正在其他设备登录\n请重新登录";
    public const string TIP_LOGIN_PAUTH_ERR = "账号登录异常，请重新登录";
    public const string TIP_LOGIN_PAUTH_TOOLONG = "登录过期，请重新登录";

    public const string TIP_SETTING_AUDIOSWITCH = "关闭音效将影响您的学习体验，\n是否依然选择关闭？";
    public const string TIP_SETTING_OPERATIONNETSWITCH = "开启流量下载，后续使用流量进行资源下载时将不再进行提醒，是否依然选择开启？";
    public const string TIP_RESTORERES_NONE = "无需恢复资源，请返回继续学习噢~";
    public const string TIP_RESTORERES_SUCCESS = "修复成功，请返回继续学习噢~";

    public const string TIP_PLAY_TIMES_PERMISSION = "你已经完成今天的学习了\n明天再来吧";
    public const string TIP_EXERCISE_KNOLEDGE_TITLE = "练习知识点";
    public const string TIP_GAME_SETTLEMENT_FAIL = "没有网络了\n点一点重试，保存本关数据";

    public const string TIP_BIND_ACCOUNT = "本地购买权限将绑定至登录账号";

    /// <summary>
    /// Maps a payment entry point to a display label through a switch, and every branch assigns, so
    /// the initial null is never returned; both expire cases give the same label.
    /// </summary>
    public static string GetEnterWayStr(EPAYMENTENTERWAY enterWay)
    {
        string enterWayStr = null;
        switch (enterWay)
        {
            case EPAYMENTENTERWAY.BuyMainMenu:
                enterWayStr = "首页";
                break;
            case EPAYMENTENTERWAY.BuyParents:
                enterWayStr = "家长中心";
                break;
            case EPAYMENTENTERWAY.BuyRollback:
                enterWayStr = "流程失败后重新打开";
                break;

            case EPAYMENTENTERWAY.CouponPage:
                enterWayStr = "优惠券去使用-购买页"; // 优惠券去使用-购买页
                break;  
            
            case EPAYMENTENTERWAY.BuyTeach_Upgrade:
                enterWayStr = "核心教学-购买引导"; // 核心教学-购买引导
                break;
            case EPAYMENTENTERWAY.BuyExercise_Upgrade:
                enterWayStr = "挑战练习-购买引导";    // 挑战练习-购买引导
                break;

            case EPAYMENTENTERWAY.BuyTeach_Expire:
                enterWayStr = "核心教学-到期弹窗"; // 核心教学-到期弹窗
                break;
            case EPAYMENTENTERWAY.BuyExercise_Expire:
                enterWayStr = "核心教学-到期弹窗";   // 核心教学-到期弹窗
                break;
            
            case EPAYMENTENTERWAY.Activity:
                enterWayStr = "活动";   //活动
                break;

            case EPAYMENTENTERWAY.VideoTeach:
                enterWayStr = "前端视频页面";  // 前端视频页面
                break;

            default:
                // Members without a case fall back to their enum identifier, e.g. a member named
                // Foo yields "Foo", and an undefined numeric value yields its number as text.
                enterWayStr = enterWay.ToString();
                break;
        }
        return enterWayStr;
    }
    /// <summary>
    /// Ids use the GameID_LevelIndex form built in GameBase.GetResultDataTemplate, e.g. game 23
    /// level 1 is "23_1"; matching is exact and case-sensitive, and unknown ids or null return an
    /// empty string, not null.
    /// </summary>
    public static string GetFreeLevelName(string levelID)
    {
        switch (levelID)
        {
            case "1_1":
                return "写数字1";
            case "1_2":
                return "写数字2";
            case "23_1":
                return "数的分合";
            case "36_1":
                return "认识平面图形";
            case "44_1":
                return "记忆力";
            case "50_1":
                return "认识方位";
            default:
                return "";
        }
    }
}
