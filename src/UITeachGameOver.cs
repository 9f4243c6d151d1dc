/*
 * Shows the end-of-lesson results. GetIntentHandle stores the starting coin count, grade and
 * experience values from the intent, plus the gained amounts when requested. It then fills the
 * displays and starts IE_Anima. The animation plays the pass sound and, when gains are shown,
 * briefly lays out the gain markers. It then hands off to the coin and experience displays to fly
 * the gains in from those marker positions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UITeachGameOver : UIBase
{
    [SerializeField] private GameObject _anima;                                 // 动画容器
    [SerializeField] private CoinDisplayer _coinDisplayer;                      // 金币显示
    [SerializeField] private EXPDisplayer _expDisplayer;                        // 经验显示
    [SerializeField] private Text _txtAddCoin;                                  // 新增金币数量文字
    [SerializeField] private Text _txtAddEXP;                                   // 新增经验数量文字
    [SerializeField] private HorizontalLayoutGroup _addObjHL;                   // 新增对象HL
    [SerializeField] private Transform _addCoin;                                // 新增金币容器
    [SerializeField] private Transform _addEXP;                                 // 新增经验容器
    [SerializeField] private AudioClip _audioGamePass;                          // 音效,通过

    private bool _needShowAdd;                                                  // 是否需要显示新增
    private int _initCoinCnt;                                                   // 初始金币数
    /// <summary>
    /// Stays 0 unless needShowAdd is true and the extra is present; the animation skips a zero
    /// amount.
    /// </summary>
    private int _addCoinCnt;                                                    // 增加的金币数量
    private int _initGrade;                                                     // 初始等级
    private int _initEXPValue;                                                  // 初始经验值
    private int _nextEXPValue;                                                  // 下个等级经验值
    private int _addEXPValue;                                                   // 增加的经验值


    public override void OnDestroy()
    {
        if (_audioGamePass != null)
        {
            // Frees the pass sound's loaded audio data and drops the reference so it isn't reused.
            _audioGamePass.UnloadAudioData();
            _audioGamePass = null;
        }
    }

    /// <summary>
    /// Left empty so the back key does nothing on this screen.
    /// </summary>
    public override void OnBackPressed()
    {
    }

    protected override void GetIntentHandle(UIIntent intent)
    {
        if (intent.ExistExtra("needShowAdd"))
        {
            _needShowAdd = (bool)intent.GetExtra("needShowAdd");
            if (_needShowAdd)
            {
                if (intent.ExistExtra("addCoinCnt")) _addCoinCnt = (int)intent.GetExtra("addCoinCnt");
                if (intent.ExistExtra("addEXPCnt")) _addEXPValue = (int)intent.GetExtra("addEXPCnt");      
            }
        }
        
        // These are read whether or not gains are shown. A missing extra leaves the field at its
        // previous or default value.
        if (intent.ExistExtra("initCoinCnt")) _initCoinCnt = (int)intent.GetExtra("initCoinCnt");
        if (intent.ExistExtra("initGrade")) _initGrade = (int)intent.GetExtra("initGrade");
        if (intent.ExistExtra("initEXPValue")) _initEXPValue = (int)intent.GetExtra("initEXPValue");
        if (intent.ExistExtra("nextEXPValue")) _nextEXPValue = (int)intent.GetExtra("nextEXPValue");

        SetData();
        StartCoroutine(IE_Anima());
    }

    /// <summary>
    /// 设置内容数据
    /// </summary>
    private void SetData()
    {
        _coinDisplayer.Init(_initCoinCnt, false);
        _expDisplayer.SetData(_initGrade, _initEXPValue, _nextEXPValue);
        _txtAddCoin.text = _addCoinCnt.ToString();
        _txtAddEXP.text = _addEXPValue.ToString();
    }

    /// <summary>
    /// UI动画
    /// </summary>
    /// <returns></returns>
    private IEnumerator IE_Anima()
    {
        AudioManager.Instance.PlaySound(_audioGamePass);

        _anima.SetActive(true);
        if(_needShowAdd)
        {
            yield return new WaitForSeconds(0.5f);
            // The layout group is enabled for one frame to place the markers just made visible,
            // then disabled so later passes don't move them before the fly animations read their
            // positions.
            _addObjHL.enabled = true;

            // 新增动画
            if (_addCoinCnt > 0) _addCoin.gameObject.SetActive(true);
            if (_addEXPValue > 0) _addEXP.gameObject.SetActive(true);

            yield return new WaitForEndOfFrame();
            _addObjHL.enabled = false;
            yield return new WaitForSeconds(0.5f);

            if (_addCoinCnt > 0)
            {
                _addCoin.gameObject.SetActive(false);
                var coinAnimTime = _coinDisplayer.ShowCoinGetAnima(_addCoin.position, _addCoinCnt);
                // Waits the coin animation's returned length minus 0.4 s, so the experience
                // animation begins before the coins finish. For example, a length of 1.2 s gives a
                // 0.8 s wait.
                yield return new WaitForSeconds(coinAnimTime - 0.4f);
            }
            if (_addEXPValue > 0)
            {
                // The marker is hidden as the experience animation starts from its position, as
                // was done for the coin marker.
                _addEXP.gameObject.SetActive(false);
                _expDisplayer.ShowEXPGetAnima(_addEXP.position, _addEXPValue);
            }
        }
    }
}
