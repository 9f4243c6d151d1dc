/*
 * Bridges a Lua-scripted mini game to C# callers: Begin pulls Begin, Pause, Continue and Reset
 * from the script table once, stores the intent and finish callback, then runs the script's Begin.
 * Pause and Continue flip HandleAble, whose setter broadcasts CORE_GAME_CLICKSTATE so listeners
 * such as GameJoyStick block or allow input. OnGameFinish stops the idle timer, blocks input and
 * hands the result to the stored callback, and Quit drops every stored delegate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityFramework;

public class GameBase : XluaBehaviour
{
    private bool _handleAble;
    /// <summary>
    /// The setter broadcasts on every assignment, even when the value is unchanged.
    /// </summary>
    public bool HandleAble   
    {   
        get { return _handleAble; }   
        set
        {
            _handleAble = value;
            BroadcastManager.Broadcast(ENotifyID.CORE_GAME_CLICKSTATE, _handleAble);
        }  
    }

    protected Callback<GameResultData> _gameFinishCallback;

    protected System.Action<GameIntent> _begin;
    protected System.Action _pause;
    protected System.Action _continue;
    protected System.Action _reset;

    protected bool _inited = false;
    protected GameIntent _curGameIntent;

    private Coroutine _noOperationCheckCor = null;

    //无论什么分辨率，都实现16:9的游戏画面
    private void Awake()
    {
        // 1.7777778 is 16/9; only wider screens change, e.g. 2400x1080 gives a ratio of about 2.22
        // and a scale of (1080/2400)*1.7778 = 0.8, applied to each direct child tagged BG, while
        // narrower or exact 16:9 screens keep their scale.
        const float scaleRatio = 1.7777778f;
        float ratio = Screen.width * 1f / (Screen.height * 1f);
        if (Mathf.Abs(ratio - scaleRatio) > 0.0001 && ratio > scaleRatio)
        {
            List<RectTransform> BGTfms = new List<RectTransform>();
            int tfmCount = transform.childCount;
            for (int i = 0; i < tfmCount; i++)
            {
                if (transform.GetChild(i).CompareTag("BG"))
                {
                    BGTfms.Add(transform.GetChild(i).GetComponent<RectTransform>());
                }
            }
            float scale = (Screen.height * 1f / (Screen.width * 1f)) * scaleRatio;
            for (int i = 0; i < BGTfms.Count; i++)
            {
                BGTfms[i].localScale = BGTfms[i].localScale * scale;
            }
        }
    }

    /// <summary>
    /// scriptEnv is created in XluaBehaviour.Start, so Begin must run after this object's Start; a
    /// Lua function the script lacks leaves its delegate null, and the matching call then does
    /// nothing.
    /// </summary>
    public virtual void Begin(GameIntent intent, Callback<GameResultData> gameFinishCallback)
    {
        if (!_inited)
        {
            scriptEnv.Get("Begin", out _begin);
            scriptEnv.Get("Pause", out _pause);
            scriptEnv.Get("Continue", out _continue);
            scriptEnv.Get("Reset", out _reset);
            _inited = true;
        }

        _curGameIntent = intent;
        _gameFinishCallback = gameFinishCallback;
        _begin?.Invoke(intent);
    }

    //调用此方法表示游戏即将被销毁，用于清理引用，防止内存泄露
    public virtual void Quit()
    {
        // Clearing _inited makes the next Begin fetch the Lua functions again.
        _gameFinishCallback = null;
        _begin = null;
        _pause = null;
        _continue = null;
        _reset = null;
        _inited = false;
    }

    public virtual void Pause()
    {
        HandleAble = false;
        _pause?.Invoke();
    }

    public virtual void Continue()
    {
        HandleAble = true;
        _continue?.Invoke();
    }

    public virtual void Reset()
    {
        _reset?.Invoke();
    }

    public virtual void OnChooseRight()
    {

    }

    public virtual void OnChooseWrong()
    {

    }

    public virtual void OnGameFinish(GameResultData resultData)
    {
        StopNoOperationCheck();
        HandleAble = false;
        _gameFinishCallback?.Invoke(resultData);
    }
    public GameResultData GetResultDataTemplate()
    {
        // LevelID joins game id and level index with an underscore, e.g. 23 and 1 give "23_1", the
        // form DataDef.GetFreeLevelName matches.
        return new GameResultData()
        {
            LevelID = _curGameIntent.GameID + "_" + _curGameIntent.LevelIndex,
            UpdateTime = TimeUtility.GetTimeStamp(System.DateTime.Now)
        };
    }

    public void StartNoOperationCheck(float time, Callback action)
    {
        // Stopping first keeps at most one pending timer; the action runs once after time seconds
        // unless StopNoOperationCheck or OnGameFinish cancels it.
        StopNoOperationCheck();
        _noOperationCheckCor = StartCoroutine(NoOperationCheck(time, action));
    }

    public void StopNoOperationCheck()
    {
        if (_noOperationCheckCor != null)
        {
            StopCoroutine(_noOperationCheckCor);
            _noOperationCheckCor = null;
        }

    }

    private IEnumerator NoOperationCheck(float time, Callback action)
    {
        yield return new WaitForSeconds(time);
        action?.Invoke();
    }

    public void GMGotoTopic(int index)
    {
        if (_inited)
        {
            System.Action<int> GMGotoTopic;
            // Looked up on every call and only after Begin; if the script has no GMGotoTopic,
            // nothing happens.
            scriptEnv.Get("GMGotoTopic", out GMGotoTopic);
            if (GMGotoTopic != null)
            {
                GMGotoTopic(index);
            }
        }
    }
}
