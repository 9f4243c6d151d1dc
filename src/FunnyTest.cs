/*
 * Manual test panel for shared UI screens and one network upload. Awake binds each button, and
 * OnDestroy removes the same handlers. Each button opens one screen (toast, tip window, resource
 * update, lesson-over, simple loading or game loading) with either typed or fixed extras. Update
 * lets Escape close four of those screens and U log the level ID list built by PrintUmengLevelID.
 * The test button parses a number and sends an exercise archive upload.
 */
using System;

using UnityEngine;
using SimpleJSON;

using UnityEngine.UI;

using UnityFramework;

/// <summary>
/// 趣味测试界面
/// </summary>
public class FunnyTest : MonoBehaviour
{
    [Header("输入")]
    [SerializeField]
    private InputField _title;
    [SerializeField]
    private InputField _content;
    [SerializeField]
    private InputField _ok;
    [SerializeField]
    private InputField _cancel;

    [Header("功能")]
    [SerializeField]
    private UIButton _btnToast;

    [SerializeField]
    private UIButton _btnWindow;

    [SerializeField]
    private UIButton _btnUpdateRes;

    [SerializeField]
    private UIButton _btnLoading;

    [SerializeField]
    private UIButton _btnLoadingSimple;

    [SerializeField]
    private UIButton _btnLoadingGame;

    [Header("测试")]
    [SerializeField]
    private UnityEngine.UI.Button _btnTest;

    [SerializeField]
    private InputField _text;

    [SerializeField]
    NumberAudioPlayer _numberAudioPlayer;

    void Awake()
    {
        _btnToast.SetClickCallback(OnBtnToastClick);
        _btnWindow.SetClickCallback(OnBtnWindowClick);
        _btnUpdateRes.SetClickCallback(OnBtnLoading1Click);
        _btnLoading.SetClickCallback(OnBtnLoading2Click);
        _btnLoadingSimple.SetClickCallback(OnBtnLoading3Click);
        _btnLoadingGame.SetClickCallback(OnBtnLoading4Click);

        _btnTest.onClick.AddListener(OnBtnTestClick);
    }

    void OnDestroy()
    {
        _btnToast.RemoveClickCallback(OnBtnToastClick);
        _btnWindow.RemoveClickCallback(OnBtnWindowClick);
        _btnUpdateRes.RemoveClickCallback(OnBtnLoading1Click);
        _btnLoading.RemoveClickCallback(OnBtnLoading2Click);
        _btnLoadingSimple.RemoveClickCallback(OnBtnLoading3Click);
        _btnLoadingGame.RemoveClickCallback(OnBtnLoading4Click);

        _btnTest.onClick.RemoveListener(OnBtnTestClick);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            UIManager.Instance.CloseUI(EUITYPE.LoadingSimple, null);
            UIManager.Instance.CloseUI(EUITYPE.UpdateRes, null);
            UIManager.Instance.CloseUI(EUITYPE.TeachGameOver, null);
            UIManager.Instance.CloseUI(EUITYPE.LoadingGame, null);
        }
        if(Input.GetKeyDown(KeyCode.U))
        {
            PrintUmengLevelID();
        }
    }

    private void OnBtnToastClick()
    {
        // Falls back to a fixed sample text when the content field is empty.
        CommonUtil.ShowToast(string.IsNullOrEmpty(_content.text) ? "通用Toast测试" : _content.text);
    }

    private void OnBtnWindowClick()
    {
        var title = _title.text;
        // A typed backslash-n pair becomes a real line break, so entering a\nb shows on two lines.
        var content = string.IsNullOrEmpty(_content.text) ? "通用弹窗测试" : _content.text.Replace("\\n", "\n");
        var ok = string.IsNullOrEmpty(_ok.text) ? "确定" : _ok.text;
        var cancel = _cancel.text;

        var intent = new UIIntent(EUITYPE.TipWindow);
        intent.PutExtra("tipWindowType", TipWindowType.Normal);
        intent.PutExtra("title", title);
        intent.PutExtra("content", content);

        // One close callback is shared by the close and cancel buttons. The cancel button is added
        // only when its name is non-empty.
        var btnCloseCallback = new Callback(() => { UIManager.Instance.CloseUI(EUITYPE.TipWindow, null); });
        intent.PutExtra("btnCloseCallback", btnCloseCallback);

        if (!string.IsNullOrEmpty(cancel))
        {
            intent.PutExtra("btnCancelName", cancel);
            intent.PutExtra("btnCancelCallback", btnCloseCallback);
        }

        intent.PutExtra("btnOkName", ok);
        // The OK button closes the same TipWindow, so every button of this window simply dismisses
        // it.
        var btnOkCallback = new Callback(() => { UIManager.Instance.CloseUI(EUITYPE.TipWindow, null); });
        intent.PutExtra("btnOkCallback", btnOkCallback);
        UIManager.Instance.OpenUI(intent);
    }

    private void OnBtnLoading1Click()
    {
        UIManager.Instance.OpenUI(EUITYPE.UpdateRes);
    }

    private void OnBtnLoading2Click()
    {
        // Fixed sample values for the lesson-over screen, passed as extras under the keys that
        // screen reads.
        var intent = new UIIntent(EUITYPE.TeachGameOver);
        intent.PutExtra("needShowAdd", true);
        intent.PutExtra("initCoinCnt", 3);
        intent.PutExtra("addCoinCnt", 15);
		intent.PutExtra("initGrade", 1);
		intent.PutExtra("initEXPValue", 5);
		intent.PutExtra("nextEXPValue", 15);
		intent.PutExtra("addEXPCnt", 15);
        UIManager.Instance.OpenUI(intent);
    }

    private void OnBtnLoading3Click()
    {
        UIManager.Instance.OpenUI(EUITYPE.LoadingSimple);
    }

    private void OnBtnLoading4Click()
    {
        var intent = new UIIntent(EUITYPE.LoadingGame);
        intent.PutExtra("name", "数数");
        intent.PutExtra("id", "2");
        UIManager.Instance.OpenUI(intent);
    }

    private void OnBtnTestClick()
    {
        var gameAuth = "USER_ID||mobile|new_user|TIMESTAMP|SIGNATURE";
        var exerciseId = "1";
        // The field must hold an integer, or int.Parse throws. Integer division then gives
        // gameTime, so 25 gives 2, while score keeps the full 25.
        var gameTimeMinutes = int.Parse(_text.text); ;
        var gameTime = gameTimeMinutes / 10;
        var result = true;
        var score = gameTimeMinutes;
        // The timestamp comes from the local clock at click time.
        var tm = TimeUtility.GetTimeStamp(DateTime.Now);
        ProxyNetData.Instance.UploadSingleExerciseArchive(gameAuth, exerciseId, gameTime, result, score, tm, OnRequestCallback);
    }

    private void OnRequestCallback(HttpHandle handle)
    {
        // handle.Result is read only when a handle came back. Otherwise concatenating null logs
        // just the prefix.
        if (null != handle)
        {
            Debug.Log("接口回调：" + handle.Result);
        }
        else
        {
            Debug.Log("接口回调：" + handle);
        }
    }


    /// <summary>
    /// Builds one "ID,description" line per teaching level and per exercise, and logs them all as a
    /// single message.
    /// </summary>
    void PrintUmengLevelID()
    {
        var log = "";
        // 遍历模块
        var infos = ProxyGame.Instance.GetAllTeachModuleInfo();
        for (int i = 0; i < infos.Length; i++)
        {
            var moduleID = infos[i].Data.Id;
            var moduleIDName = infos[i].Data.Name;
            // 遍历课程
            for (int k = 0; k < infos[i].Lessons.Length; k++)
            {
                var lessonId = infos[i].Lessons[k].Data.Id;
                var lessonIdName = infos[i].Lessons[k].Data.Name;
                // 遍历关卡例子
                for (int j = 0; j < infos[i].Lessons[k].Levels.Length; j++)
                {
                    // Levels are numbered from 1: module "3", lesson "12" and IndexInLesson 0 give
                    // the ID "teach-3-12-1".
                    var levelId = (infos[i].Lessons[k].Levels[j].IndexInLesson + 1).ToString();
                    log += "teach-" + moduleID + "-" + lessonId + "-" + levelId + "," +"核心教学-" + moduleIDName + "-" + lessonIdName + "-第" + levelId + "关" + "\n";
                }
            }
        }

        // 遍历课程
        var exerciseInfos = ProxyGame.Instance.GetAllExerciseInfo();
        for (int i = 0; i < exerciseInfos.Length; i++)
        {
            // Exercises without game data are left out of the list.
            if (exerciseInfos[i].GameData == null) continue;
            log += "exercise-" + exerciseInfos[i].ID + "," + "挑战练习-" + exerciseInfos[i].Data.Name + "\n";
        }
        Debug.Log(log);
    }
    /// <summary>
    /// Same walk over video levels. It starts from a header, prefixes each line with a newline and
    /// logs the result as an error.
    /// </summary>
    void PrintVideoLevelID()
    {
        var log = "umeng视频关卡";
        // 遍历模块
        var infos = ProxyGame.Instance.GetAllTeachModuleInfo();
        for (int i = 0; i < infos.Length; i++)
        {
            // 遍历课程
            for (int k = 0; k < infos[i].Lessons.Length; k++)
            {
                // 遍历关卡例子
                for (int j = 0; j < infos[i].Lessons[k].VideoLevels.Length; j++)
                {
                    var info = infos[i].Lessons[k].VideoLevels[j];
                    // The level number is IndexInLesson plus one, so IndexInLesson 2 gives the
                    // suffix "-3".
                    log += "\nteachVideo-" + info.ModuleID + "-" + info.LessonID + "-" + (info.IndexInLesson + 1) + ",核心教学视频-" + infos[i].Data.Name + "-" + infos[i].Lessons[k].Data.Name + "-" + (info.IndexInLesson + 1);
                }
            }
        }

        Debug.LogError(log);
    }
}
