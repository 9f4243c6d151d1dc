/*
 * Runs a screen for decorating one land plot. The player picks house, roof and decoration items
 * from tabbed lists, drags them onto a panel, and then saves. The city and land ids come from the
 * open intent. They set up the panel and the lists; then either the first-run guide or the first
 * tab starts. Each pick or drop changes a per-item preview count and adjusts the list's owned
 * amount in the opposite direction. On confirm, negative amounts become purchases, which are sent
 * one request at a time before the layout is uploaded. The _handelAble flag is shared by taps,
 * drags, coroutines and network callbacks, so only one action runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

namespace MathWorld
{
    public class UIMathWorldDIY : UIBase
    {
        [SerializeField]
        private UIButton _returnBtn;
        [SerializeField]
        private CoinDisplayer _coinDisplayer;
        [SerializeField]
        private AudioClip _coinLackClip;
        [SerializeField]
        private AudioClip _chooseHouseClip;
        [SerializeField]
        private AudioClip _saveSuccessClip;
        private string _cityId;
        private string _landId;
        [SerializeField]
        private DIYDressTagList[] _dressTagListArray;
        /// <summary>
        /// Tab currently shown. It is null until the first OnDressTagClick, and
        /// AddPreviewDataHandle dereferences it.
        /// </summary>
        private DIYDressTagList _currentDressTagList;
        [SerializeField]
        private Image _dressListFrame;
        [SerializeField]
        private DIYDressPanel _dressPanel;
        [SerializeField]
        private DIYDressDrag _dressDrag;
        private Toggle _currentTog;
        [SerializeField]
        private DIYGuide _guidePanel;
        /// <summary>
        /// PlayerPrefs keys where 0, which is also the value when the key is unset, means the guide
        /// has not been shown yet.
        /// </summary>
        private string _guideKey = "MathWorldDIYGuide";
        private string _guideGoExerciseKey = "MathWorldDIYGoExerciseGuide";
        /// <summary>
        /// Ids per dress type whose list cells must be redrawn on the next RefreshDressData.
        /// Broadcast updates fill it, and previewed ids are merged into it.
        /// </summary>
        private Dictionary<LandDressType, List<string>> _waitRefreshDressDic;
        /// <summary>
        /// Net number of picks per type and id that the panel has not yet saved. It is +1 for each
        /// pick from a list and -1 when a pick is returned.
        /// </summary>
        private Dictionary<LandDressType, Dictionary<string, int>> _previewDic;
        [SerializeField]
        private GameObject _notEnoughCoinTip;
        [SerializeField]
        private UIButton _goExerciseBtn;
        [SerializeField]
        private AudioClip _notEnoughCoinClip;
        [SerializeField]
        private UIButton _closeNotEnoughCoinTipBtn;
        [SerializeField]
        private GameObject _guideGoExercise;
        public override void OnCreate()
        {
            base.OnCreate();
            _waitRefreshDressDic = new Dictionary<LandDressType, List<string>>();
            _previewDic = new Dictionary<LandDressType, Dictionary<string, int>>();
            AddListener();
            AdapterUI();
            _coinDisplayer.Init(ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal, true);
            // The drag component reports move and release; both are forwarded to the dress panel.
            _dressDrag.Init(OnDragCallback, OnDragUpCallback);
            _notEnoughCoinTip.gameObject.SetActive(false);
        }
        public override void OnVisible()
        {
            base.OnVisible();
            UmengHandle.Instance.Event(UmengEvent.world_diy);
        }
        protected override void GetIntentHandle(UIIntent intent)
        {
            base.GetIntentHandle(intent);
            _cityId = intent.GetExtra("CityId") as string;
            _landId = intent.GetExtra("LandId") as string;
            // Both ids are required by the panel and by the upload, so the screen closes itself
            // when either is missing.
            if (string.IsNullOrEmpty(_cityId) || string.IsNullOrEmpty(_landId))
            {
                XMDebug.LogError("异常:进入DIY城市id为空");
                UIManager.Instance.CloseUI(this);
                return;
            }
            InitDressPanel();
            InitDressList();
            // When the guide starts, its coroutine selects the first tab itself; otherwise the
            // first tab is selected here. Either way _dressTagListArray must hold at least one
            // entry.
            if (!ShowGuide())
            {
                OnDressTagClick(_dressTagListArray[0]);
            }
        }
        public override void OnDestroy()
        {
            base.OnDestroy();
            RemoveListener();
            // Each clip is stopped before its audio data is unloaded, so no clip of this screen is
            // still playing afterwards.
            var audioClips = new[] {_coinLackClip, _chooseHouseClip, _saveSuccessClip, _notEnoughCoinClip };
            for (int i = 0; i < audioClips.Length; i++)
            {
                AudioManager.Instance.StopSound(audioClips[i]);
                audioClips[i].UnloadAudioData();
                audioClips[i] = null;
            }
        }
        public override void OnBackPressed()
        {
            // Back is ignored while the guide is visible. An open coin tip is closed first, before
            // any return happens.
            if (!_guidePanel.gameObject.activeInHierarchy)
            {
                if (!_notEnoughCoinTip.gameObject.activeInHierarchy)
                {
                    OnReturnBtnClick();
                }
                else
                {
                    OnCloseNotEnoughCoinTipClick();
                }
            }
        }
        private void AddListener()
        {
            // Both subscriptions must be matched with the same generic arguments in
            // RemoveListener, or the handlers stay registered after this screen is destroyed.
            BroadcastManager.AddListener<bool>((ushort)EBroadType.PlayerInfoUpdate, OnLoginEvent);
            BroadcastManager.AddListener<LandDressType, string>((ushort)EBroadType.MathWorldDataUpdate, OnUpdateDressInfoEvent);
            _returnBtn.SetClickCallback(OnReturnBtnClick);
            foreach (var tag in _dressTagListArray)
            {
                // Each lambda captures its own tag. Because lambdas cannot be removed by
                // reference, RemoveListener clears all callbacks on these buttons instead.
                tag.Btn.SetClickCallback(() =>
                {
                    OnDressTagClick(tag);
                });
            }
            _closeNotEnoughCoinTipBtn.SetClickCallback(OnCloseNotEnoughCoinTipClick);
            _goExerciseBtn.SetClickCallback(OnGoExerciseClick);
        }
        private void RemoveListener()
        {
            BroadcastManager.RemoveListener<bool>((ushort)EBroadType.PlayerInfoUpdate, OnLoginEvent);
            BroadcastManager.RemoveListener<LandDressType, string>((ushort)EBroadType.MathWorldDataUpdate, OnUpdateDressInfoEvent);

            _returnBtn.RemoveClickCallback(OnReturnBtnClick);
            foreach (var tag in _dressTagListArray)
            {
                tag.Btn.RemoveAllClickCallback();
            }
            _closeNotEnoughCoinTipBtn.RemoveClickCallback(OnCloseNotEnoughCoinTipClick);
            _goExerciseBtn.RemoveClickCallback(OnGoExerciseClick);
        }
        private void OnLoginEvent(bool result)
        {
            if (result)
            {
                // Input is locked so nothing runs while the city list loads; this screen closes
                // only once that list has finished loading.
                _handelAble = false;
                UIIntent intent = new UIIntent(EUITYPE.MathWorldCityList);
                intent.LoadDoneCallback = (ui) =>
                {
                    UIManager.Instance.CloseUI(this);
                };
                UIManager.Instance.OpenUI(intent);
            }
        }
        private void OnUpdateDressInfoEvent(LandDressType type, string id)
        {
            AddWaitRefreshDressDic(type, id);
        }
        /// <summary>
        /// Every previewed id is merged into the redraw set, and each id is then redrawn on the tab
        /// of the same type. For example, a preview of House "h1" plus a broadcast for Roof "r2"
        /// gives {House:[h1], Roof:[r2]}. The House list then updates h1 and the Roof list updates
        /// r2, and both dictionaries are emptied.
        /// </summary>
        private void RefreshDressData()
        {
            foreach (var landDressTypeDic in _previewDic)
            {
                if (_waitRefreshDressDic.ContainsKey(landDressTypeDic.Key) == false)
                {
                    _waitRefreshDressDic.Add(landDressTypeDic.Key, new List<string>());
                }
                foreach (var id in landDressTypeDic.Value)
                {
                    if (_waitRefreshDressDic[landDressTypeDic.Key].Contains(id.Key) == false)
                    {
                        _waitRefreshDressDic[landDressTypeDic.Key].Add(id.Key);
                    }
                }
            }
            foreach (var landDressTypeDic in _waitRefreshDressDic)
            {
                if (landDressTypeDic.Value.Count > 0)
                {
                    for (int i = 0; i < _dressTagListArray.Length; i++)
                    {
                        if (_dressTagListArray[i].DressType == landDressTypeDic.Key)
                        {
                            for (int j = 0; j < landDressTypeDic.Value.Count; j++)
                            {
                                _dressTagListArray[i].DressList.UpdateView(landDressTypeDic.Value[j]);
                            }
                        }
                    }
                }
            }
            _waitRefreshDressDic.Clear();
            _previewDic.Clear();
        }
        private void OnReturnBtnClick()
        {
            if (_handelAble)
            {
                _handelAble = false;
                UIManager.Instance.CloseUI(this);
            }
        }
        private void OnDressTagClick(DIYDressTagList tagList)
        {
            // The click is ignored while input is locked or when the tab is already selected.
            if (_handelAble == false || _currentDressTagList == tagList)
            {
                return;
            }
            // A placement that is not yet confirmed blocks switching tabs; the OK button is shaken
            // instead.
            if (_dressPanel.IsHaveWaitKeep())
            {
                _dressPanel.ShakeOkBtn();
                return;
            }
            if (_currentDressTagList != null)
            {
                _currentDressTagList.SelectState(false);
            }
            _currentDressTagList = tagList;
            _currentDressTagList.SelectState(true);
            // The first visit to a tab, tracked by its own GuideKey, plays the list intro
            // animation.
            if (PlayerPrefs.GetInt(tagList.GuideKey) == 0)
            {
                StartCoroutine(IListDownToUp(tagList));
            }
            // Sends an analytics event labelled by the tab's dress type; other types send none.
            if (tagList.DressType == LandDressType.House)
            {
                UmengHandle.Instance.Event(UmengEvent.world_diy_page, "房子");
            }
            else if (tagList.DressType == LandDressType.Roof)
            {
                UmengHandle.Instance.Event(UmengEvent.world_diy_page, "屋顶");
            }
            else if (tagList.DressType == LandDressType.Decorate)
            {
                UmengHandle.Instance.Event(UmengEvent.world_diy_page, "装饰");
            }
        }
        private void OnCloseNotEnoughCoinTipClick()
        {
            // The coin tip cannot be dismissed while the go-exercise guide is showing on it.
            if (!_guideGoExercise.activeInHierarchy)
            {
                _notEnoughCoinTip.gameObject.SetActive(false);
            }
        }
        private void OnGoExerciseClick()
        {
            if (_handelAble)
            {
                _handelAble = false;
                // The city map is closed immediately, and this screen closes only after the
                // exercise chooser has loaded.
                UIManager.Instance.CloseUI(EUITYPE.MathWorldCityMap);
                UIIntent intent = new UIIntent(EUITYPE.ExerciseChoose);
                intent.LoadDoneCallback = (ui) =>
                {
                    UIManager.Instance.CloseUI(this);
                };
                UIManager.Instance.OpenUI(intent);
            }
        }
        private void AdapterUI()
        {
            // The difference between design height and actual root height shrinks the frame and
            // every list. For example, with a build height of 1080 and a root height of 960, dif
            // is 120 and each list becomes 120 units shorter. A negative dif makes them taller.
            float dif = ConfigManager.Instance.BuildHeight - UIManager.Instance.UIRootSize.y;
            _dressListFrame.rectTransform.sizeDelta -= new Vector2(0, dif);
            foreach (var tag in _dressTagListArray)
            {
                tag.DressList.GetComponent<RectTransform>().sizeDelta -= new Vector2(0, dif);
            }
            // 1.7777778 is 16:9. On wider screens the panel and the tip background are scaled by
            // root height over build height, for example 960 / 1080 ≈ 0.889.
            float adapterScale = 1.7777778f;
            if ((Screen.width * 1.0f) / (Screen.height * 1.0f) > adapterScale)
            {
                float scale = UIRoot.UIRootSize.y / ConfigManager.Instance.BuildHeight;
                _dressPanel.transform.localScale = Vector3.one * scale;
                _notEnoughCoinTip.transform.Find("Bg").localScale = Vector3.one * scale;
            }
        }
        private void InitDressPanel()
        {
            _dressPanel.Init(_cityId, _landId, OnClickDressCallback, OnUndoDressCallback, GetHandelAble, OnDressPanelDressDrag);
        }
        private void InitDressList()
        {
            foreach (var tagList in _dressTagListArray)
            {
                tagList.DressList.Init(tagList.DressType, OnDressClick);
                tagList.SelectState(false);
            }
        }
        /// <summary>
        /// Returns true only when the guide starts; the caller then skips its own first-tab
        /// selection.
        /// </summary>
        private bool ShowGuide()
        {
            bool result = false;
            if (PlayerPrefs.GetInt(_guideKey) == 0)
            {
                result = true;
                SetScrollAble(false);
                StartCoroutine(IShowGuide());
            }
            return result;
        }
        private IEnumerator IShowGuide()
        {
            // Both keys are saved before any step runs, so an interrupted guide is not shown again
            // and the first tab's intro is not played twice.
            PlayerPrefs.SetInt(_dressTagListArray[0].GuideKey, 1);
            PlayerPrefs.SetInt(_guideKey, 1);
            PlayerPrefs.Save();
            OnDressTagClick(_dressTagListArray[0]);
            yield return IListDownToUp(_dressTagListArray[0]);
            // The dress panel is moved under the guide panel as its first child, so it is drawn
            // beneath the guide's overlay while staying visible.
            _dressPanel.transform.SetParent(_guidePanel.transform);
            _dressPanel.transform.SetAsFirstSibling();
            var copySource = _dressTagListArray[0].DressList.YScroller.TopCell() as DIYDressItem;
            // A disabled copy of the top list cell is placed over the original for the guide to
            // point at. Its pivot becomes centred, and it is moved by half its width right and
            // half its height down, which keeps it in place if its previous pivot was top-left.
            var tempClone = Instantiate(copySource, _guidePanel.transform);
            var pooDressItem = tempClone.GetComponent<DIYDressItem>();
            pooDressItem.enabled = false;
            pooDressItem.transform.SetAsFirstSibling();
            pooDressItem.transform.position = copySource.gameObject.transform.position;
            var cloneSize = pooDressItem.transform.GetComponent<RectTransform>().sizeDelta;
            pooDressItem.transform.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            pooDressItem.transform.localPosition = (Vector2)pooDressItem.transform.localPosition + new Vector2(cloneSize.x / 2f, -cloneSize.y / 2f);
            // When the guide's target is used, it performs a normal item click and hides the
            // copy's new tag if the item was new.
            _guidePanel.BeginGuide(copySource.DressData, copySource.IsNewDress, (dressData) =>
            {
                var isNew = copySource.IsNewDress;
                OnDressClick(dressData, isNew);
                if (isNew == true)
                {
                    GameObject purchaseTag = pooDressItem.transform.Find("NewTag").gameObject;
                    if (purchaseTag != null)
                    {
                        purchaseTag.SetActive(false);
                    }
                }
            }, cloneSize,
            pooDressItem.transform.position, _dressPanel.transform.position, 1f);
            // The guide ends only after the player has placed an item that still awaits
            // confirmation.
            while (_dressPanel.IsHaveWaitKeep() == false)
            {
                yield return null;
            }
            // Restores the panel under this screen and keeps the coin tip drawn above it.
            _dressPanel.transform.SetParent(transform);
            _dressPanel.transform.SetAsLastSibling();
            _notEnoughCoinTip.transform.SetAsLastSibling();
            _guidePanel.StopGuide();
            SetScrollAble(true);
        }
        private void OnDressClick(MathWorldDressData dressData, bool isNew)
        {
            if (_handelAble)
            {
                // Input and scrolling stay locked until OnDragUpCallback runs when the drag is
                // released.
                _handelAble = false;
                SetScrollAble(false);
                CommonAudioResManager.Instance.PlayAudio("Audio/ClickUIBtn");
                // Picking a non-house item while no house is placed plays a prompt and animates
                // the house tab.
                if (_dressPanel.IsHaveHouse() == false
                    && dressData.Type != LandDressType.House)
                {
                    AudioManager.Instance.PlaySound(_chooseHouseClip);
                    TagHint(LandDressType.House);
                }
                _dressDrag.Begin(dressData, false);
                if (isNew && _currentDressTagList != null)
                {
                    _currentDressTagList.DressList.RemoveNewTag(dressData);
                }
                // The pick counts as one previewed item from the moment the drag begins;
                // OnDragUpCallback subtracts it again if the drop is rejected.
                AddPreviewDataHandle(dressData.Type, dressData.Id, 1);
            }
        }
        private void OnDressPanelDressDrag(MathWorldDressData dressData, string oldId)
        {
            // Dragging an item that is already on the panel starts without changing preview
            // counts, because the item was counted when it was first picked.
            if (_handelAble)
            {
                _handelAble = false;
                SetScrollAble(false);
                CommonAudioResManager.Instance.PlayAudio("Audio/ClickUIBtn");
                _dressDrag.Begin(dressData, true);
            }
        }
        private void OnDragCallback(MathWorldDressData dressData, Vector2 vec)
        {
            _dressPanel.DragHandle(dressData, vec);
        }
        /// <summary>
        /// The panel's result drives the counts. A rejected drop from a list undoes the +1 for the
        /// dragged id. A rejected drop from the panel that reports an id adds 1 for that id. An
        /// accepted drop that reports an id subtracts 1 for it. Input is unlocked in every case.
        /// </summary>
        private void OnDragUpCallback(MathWorldDressData dressData, Vector2 vec, bool isFromDressPanel)
        {
            bool choose = true; string chooseId = string.Empty;
            var result = _dressPanel.DragUpHandle(dressData, vec, isFromDressPanel);
            choose = result.Item1;
            chooseId = result.Item2;
            if (choose == false)
            {
                if (isFromDressPanel == false)
                {
                    AddPreviewDataHandle(dressData.Type, dressData.Id, -1);
                }
                else if (string.IsNullOrEmpty(chooseId) == false)
                {
                    AddPreviewDataHandle(dressData.Type, chooseId, 1);
                }
            }
            else if (string.IsNullOrEmpty(chooseId) == false)
            {
                AddPreviewDataHandle(dressData.Type, chooseId, -1);
            }
            _handelAble = true;
            SetScrollAble(true);
        }
        /// <summary>
        /// The preview count goes up by count and the current tab's amount goes down by the same
        /// count, so their sum stays the same. For example, with 2 owned, three picks give preview
        /// 3 and amount -1, which OnClickDressCallback reads as 1 to buy.
        /// </summary>
        private void AddPreviewDataHandle(LandDressType type, string id, int count)
        {
            if (_previewDic.ContainsKey(type) == false)
            {
                _previewDic.Add(type, new Dictionary<string, int>());
            }
            if (_previewDic[type].ContainsKey(id) == false)
            {
                _previewDic[type].Add(id, 0);
            }
            _previewDic[type][id] += count;
            // The amount is changed on the current tab's list, whatever type is passed in.
            _currentDressTagList.DressList.AddDressInfoAmount(id, -count);
        }
        private void OnUndoDressCallback()
        {
            RefreshDressData();
        }
        private void SetScrollAble(bool bo)
        {
            foreach (var tagList in _dressTagListArray)
            {
                tagList.DressList.GetComponent<ScrollRect>().vertical = bo;
            }
        }
        /// <summary>
        /// Input and scrolling are locked for the length of time that the list animation reports,
        /// then unlocked again.
        /// </summary>
        private IEnumerator IListDownToUp(DIYDressTagList tagList)
        {
            _handelAble = false;
            SetScrollAble(false);
            PlayerPrefs.SetInt(tagList.GuideKey, 1);
            PlayerPrefs.Save();
            var time = tagList.DressList.ListDownToUp();
            yield return new WaitForSeconds(time);
            _handelAble = true;
            SetScrollAble(true);
        }
        private void TagHint(LandDressType type)
        {
            foreach (var tagList in _dressTagListArray)
            {
                if (tagList.DressType == type)
                {
                    // Fires the "Hint" trigger on the Animator of each tab button of the given
                    // type.
                    tagList.Btn.GetComponent<Animator>().SetTrigger("Hint");
                }
            }
        }
        /// <summary>
        /// Given to the dress panel so that it can check the same input lock.
        /// </summary>
        public bool GetHandelAble()
        {
            return _handelAble;
        }
        /// <summary>
        /// Adds an id to the redraw set at most once per type.
        /// </summary>
        private void AddWaitRefreshDressDic(LandDressType type, string id)
        {
            if (_waitRefreshDressDic.ContainsKey(type) == false)
            {
                _waitRefreshDressDic.Add(type, new List<string>());
            }
            if (_waitRefreshDressDic[type].Contains(id) == false)
            {
                _waitRefreshDressDic[type].Add(id);
            }
        }
        private void OnClickDressCallback()
        {
            if (_handelAble)
            {
                // When the network is down, only a toast is shown; the save goes ahead anyway.
                if (CmdNetStageWarring.CheckNetStage() == false)
                {
                    CmdNetStageWarring.ShowNoneNetWorkToast();
                }
                _handelAble = false;
                Dictionary<MathWorldDressData, int> needBuyDic = new Dictionary<MathWorldDressData, int>();
                bool isPurchaseFailed = false;
                foreach (var landDressTypeDic in _previewDic)
                {
                    foreach (var tagData in _dressTagListArray)
                    {
                        if (tagData.DressType == landDressTypeDic.Key)
                        {
                            foreach (var id in landDressTypeDic.Value)
                            {
                                // A negative amount means more were previewed than are owned; for
                                // example, -2 adds the item to the purchase list with a count of
                                // 2.
                                int diffCount = tagData.DressList.GetDressInfoAmount(id.Key);
                                // 预览数目大于了总数 需要扣钱
                                if (diffCount < 0)
                                {
                                    needBuyDic.Add(ProxyMathWorld.Instance.DressXmlData.GetDataById(landDressTypeDic.Key, id.Key), Math.Abs(diffCount));
                                }
                            }
                        }
                    }
                }

                if (needBuyDic.Count > 0)
                {
                    int cost = 0;
                    foreach (var key in needBuyDic)
                    {
                        // A price of -1 marks an item that cannot be bought. The whole purchase
                        // stops, and the save is not made.
                        if(key.Key.Coin == -1)
                        {
                            isPurchaseFailed = true;
                            break;
                        }
                        // The total is price × shortfall summed over items; for example, 30×2 plus
                        // 50×1 gives 110.
                        cost += key.Key.Coin * key.Value;
                        XMDebug.Log("购买id:" + key.Key.Id, "购买价格:" + key.Key.Coin, "购买数量:" + key.Value);
                    }
                    if (isPurchaseFailed == false)
                    {
                        if (ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal >= cost)
                        {
                            StartCoroutine(IBuyDress(needBuyDic, BuyDressDone));
                        }
                        else
                        {
                            // When coins are short, the preview is reverted, the failure is shown
                            // and the coin tip opens. The go-exercise guide appears only the first
                            // time this happens.
                            RefreshDressData();
                            AudioManager.Instance.PlaySound(_coinLackClip);
                            _dressPanel.DressResult(false);
                            AudioManager.Instance.PlaySound(_notEnoughCoinClip);
                            _notEnoughCoinTip.gameObject.SetActive(true);
                            if (PlayerPrefs.GetInt(_guideGoExerciseKey) == 0)
                            {
                                PlayerPrefs.SetInt(_guideGoExerciseKey, 1);
                                PlayerPrefs.Save();
                                _guideGoExercise.gameObject.SetActive(true);
                            }
                            else
                            {
                                _guideGoExercise.gameObject.SetActive(false);
                            }
                            _handelAble = true;
                        }
                    }
                    else
                    {
                        RefreshDressData();
                        CommonUtil.ShowToast("要购买的物品是非卖品");
                        _dressPanel.DressResult(false);
                        _handelAble = true;
                    }
                }
                else
                {
                    // With nothing to buy, the layout is uploaded straight away.
                    SendDressArchive();
                }
            }
        }
        /// <summary>
        /// The layout is uploaded only after every purchase has succeeded. On failure the preview
        /// is reverted and input is unlocked.
        /// </summary>
        private void BuyDressDone(bool result)
        {
            if (result)
            {
                SendDressArchive();
            }
            else
            {
                RefreshDressData();
                _dressPanel.DressResult(false);
                _handelAble = true;
            }
        }
        /// <summary>
        /// Sends one purchase request per item on a copy of the dictionary. It waits for each
        /// callback, using isSending, before sending the next, and stops at the first failure. A
        /// login error goes to LoginManager; any other error shows a toast. The callback gets true
        /// only if every request succeeded.
        /// </summary>
        private IEnumerator IBuyDress(Dictionary<MathWorldDressData, int> data, Action<bool> endCallback)
        {
            bool isBuyResult = true;
            var tempData = new Dictionary<MathWorldDressData, int>(data);
            bool isSending = false;
            foreach (var key in tempData)
            {
                isSending = true;
                ProxyMathWorld.Instance.OnSendServerRequest(new BuyDressRequest(key.Key, (resultData) =>
                {
                    if (resultData.ErrorCode != EERRORCODE.RequestSuccess)
                    {
                        if (LoginManager.Instance.DealLoginException(resultData.ErrorCode) == false)
                        {
                            CommonUtil.ShowToast(resultData.Msg);
                        }
                        isBuyResult = false;
                    }
                    isSending = false;
                }, key.Value));
                while (isSending)
                {
                    yield return null;
                }
                if (isBuyResult == false)
                {
                    break;
                }
            }
            endCallback?.Invoke(isBuyResult);
        }
        private void SendDressArchive()
        {
            // Uploads the panel's previewed layout for this city; the result arrives in
            // SendDressArchiveDone.
            ProxyMathWorld.Instance.OnSendServerRequest(new UploadLandRequest(_cityId, _dressPanel.PreviewArchive, SendDressArchiveDone));
        }
        /// <summary>
        /// On success the panel confirms and a sound plays; on failure the panel reverts. In both
        /// cases the lists are redrawn, the preview counts are cleared and input is unlocked.
        /// </summary>
        private void SendDressArchiveDone(NetResultData resultData)
        {
            if (resultData.ErrorCode == EERRORCODE.RequestSuccess)
            {
                _dressPanel.DressResult(true);
                AudioManager.Instance.PlaySound(_saveSuccessClip);
            }
            else
            {
                if (LoginManager.Instance.DealLoginException(resultData.ErrorCode) == false)
                {
                    CommonUtil.ShowToast(resultData.Msg);
                }
                _dressPanel.DressResult(false);
            }
            RefreshDressData();
            _handelAble = true;
        }
    }

    /// <summary>
    /// One configured tab: its dress type, button, list, highlight objects and the PlayerPrefs key
    /// of its first-visit intro.
    /// </summary>
    [Serializable]
    public class DIYDressTagList
    {
        public LandDressType DressType;
        public UIButton Btn;
        public DIYDressList DressList;
        [SerializeField]
        private GameObject[] _selectObjs;
        public string GuideKey;
        /// <summary>
        /// Shows or hides every highlight object; a null array is skipped.
        /// </summary>
        public void SelectState(bool bo)
        {
            if (_selectObjs != null)
            {
                for (int i = 0; i < _selectObjs.Length; i++)
                {
                    _selectObjs[i].SetActive(bo);
                }
            }
        }
    }
}
