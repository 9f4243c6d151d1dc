/*
 * Shows resource update progress: SetProgress sets a target value, and Update moves the slider and
 * percentage text toward it in short catch-up bursts instead of jumping. Staggered paw images fade
 * in and out endlessly. _toProgress, _isStart and _tip are static, so they are shared by every
 * instance and persist between screens; OnCreate resets the target and OnDestroy resets the tip
 * and start flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UIUpdateRes : UIBase
{

    public Slider Progress;
    public Text Percent;


    private float InTime = 0;
    private float OutTime = 0;

    private float _displayProgress;
    private bool _Catching = false;
    private float _Speed;
    private float IntervalTime = 0.1f;
    [SerializeField]
    private RectTransform _imgRectTrans;

    public GameObject[] Paws;

    //_toProgress 当前进度
    private static float _toProgress = 0;
    private static bool _isStart = true;
    private static string _tip = "";

    public override void OnCreate()
    {
        base.OnCreate();

        _displayProgress = 0f;
        _toProgress = 0f;
        _Catching = false;
        Progress.interactable = false;
        Progress.value = 0;
        Percent.text = "0%";
        for(int i= 0; i< Paws.Length;i++)
        {
            CoroutineManager.Instance.StartCoroutine(SetPawAnima(Paws[i].GetComponent<Image>(), 1, 1, i*0.5f));
        }

    }

    public override void OnVisible()
    {
        base.OnVisible();



    }

    public override void OnStop()
    {
        Progress.value = 0;
        Percent.text = "0%";
        Progress.gameObject.SetActive(false);

        base.OnStop();
    }

    public override void OnDestroy()
    {
        base.CancelInvoke();
        _tip = "";
        _isStart = true;
        base.OnDestroy();
    }

    public override void OnBackPressed()
    {

    }

    void Update()
    {
      
        //进度条自动推进设定
        if (_displayProgress < 1)
        {
            //当前进度小于预定义
            if (_Catching)//已设定追赶速度
            {
                _displayProgress += _Speed;
                if (_displayProgress > _toProgress)
                {
                    _displayProgress = _toProgress;
                    _Catching = false;
                }
            }
            else
            {
                //未追赶当前进度，先设定追赶速度
                if (_displayProgress < _toProgress)
                {
                    //之前已存在进度，或后续有进度反馈使得_toProgress变大
                    //设定追赶速度
                    _Catching = true;
                    // Speed spreads the remaining gap over 6 frames (0.1 s × 60), so moving from 0
                    // toward 0.6 takes 0.1 per frame; Changebool clears _Catching after 0.1 s and
                    // the next frame recomputes speed from the gap left, with 0.0001 as the floor.
                    _Speed = (_toProgress - _displayProgress) / (IntervalTime * 60);
                    if (_Speed < 0.0001f)
                    {
                        _Speed = 0.0001f;
                    }

                    IEnumerator enu = Changebool(IntervalTime);
                    StartCoroutine(enu);
                }
                else
                {
                    // When the target is at or below the displayed value the display snaps to it,
                    // so a lower target moves the bar back.
                    _displayProgress = _toProgress;
                }
            }
            Progress.value = _displayProgress;
            // The cast truncates, so 0.999 shows 99%; once the display reaches 1 this block stops
            // running and the text stays as last written.
            Percent.text = _tip+" " + (int)(_displayProgress * 100) + "%";
        }
    }

    IEnumerator Changebool(float waitTime)
    {
        yield return new WaitForSeconds(waitTime); //等待 秒
        _Catching = false;
    }

    //设定当前进度（若有切场景等情况，理应放在外边）
    public void SetProgress(float val)//设定进度
    {
        //进度显示
        if (!this.Progress.gameObject.activeSelf)
        {
            // OnStop hides the slider, so the first call after that shows it again.
            this.Progress.gameObject.SetActive(true);
        }
        // Expected in the 0 to 1 range, since Update stops at 1 and multiplies by 100 for the
        // text.
        _toProgress = val;
    }

    IEnumerator SetPawAnima(Image target,float toValue, float duration, float delay =0)
    {
        yield return new WaitForSeconds(delay);
        // Each paw fades to alpha 1 over 1 s after a half-second tween delay, then loops back and
        // forth forever; paws start 0.5 s apart, as set in OnCreate.
        Tweener fadeAnim = target.DOFade(toValue, duration);
        Sequence sequence = DOTween.Sequence();
        fadeAnim.SetDelay(duration / 2);
        sequence.Append(fadeAnim);
        sequence.SetLoops(-1, LoopType.Yoyo).Play();
    }
}
