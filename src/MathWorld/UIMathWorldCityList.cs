/*
 * Shows the math-world cities on a looped track of layout points, where the player drags to rotate
 * them and taps the front city to enter or unlock it. On create it reads the city table, measures
 * the track and picks which city starts in front; on each show, Begin tweens every city from its
 * start point to its track point. A click locks input through _handelAble, sends a server request
 * and starts IGotoCity. That coroutine polls the shared _requestState and _requestError fields
 * until a callback sets them or ten seconds pass. It then downloads the city assets and opens the
 * city map, or reports the error and unlocks input.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityFramework;

namespace MathWorld
{
    public class UIMathWorldCityList : UIBase, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Progress of the current server request. IGotoCity polls it, and the request callbacks or
        /// the ten-second timeout move it out of Wait.
        /// </summary>
        private enum RequestState
        {
            Wait,
            Success,
            Fail
        }

        [SerializeField]
        private CityChooseItem[] _cityItemArray;
        [SerializeField]
        private AudioClip _lockClip;
        [SerializeField]
        private AudioClip _waitUnLockClip;
        [SerializeField]
        private UIButton _returnBtn;
        [SerializeField]
        private CoinDisplayer _coinDisplayer;
        [SerializeField]
        private RectTransform _magnifiedArea;

        /// <summary>
        /// 所有城市数据
        /// </summary>
        private Dictionary<string, MathWorldCityData> _cityDataDic;

        /// <summary>
        /// Must be reset to Wait before each request, otherwise IGotoCity would skip its wait loop
        /// on a stale Success or Fail.
        /// </summary>
        private RequestState _requestState = RequestState.Wait;
        /// <summary>
        /// Holds the last server result, whose ErrorCode and Msg the failure branch of IGotoCity
        /// reports.
        /// </summary>
        private NetResultData _requestError = null;
        /// <summary>
        /// Set only when an unlock succeeds, and cleared by IPlayUnlockAnimat, so the unlock
        /// animation plays at most once per unlock.
        /// </summary>
        private bool _isNeedPlayUnlock = false;
        /// <summary>
        /// Drag multiplier from screen pixels to track distance. OnCreate rescales it to a
        /// 1280-wide reference, so at 1920 pixels it becomes 0.8 * 1280 / 1920 ≈ 0.533.
        /// </summary>
        private float _dragMove = 0.8f;

        /// <summary>
        /// 首个城市的 索引
        /// </summary>
        private int _firstCityIndex = -1;

        /// <summary>
        /// 椭圆城市布局线数组
        /// 这些点 可以看做一个环形
        /// 与城市需要连接
        /// </summary>
        [SerializeField]
        private Transform[] _pointArray;

        /// <summary>
        /// 椭圆城市布局线初始数组
        /// 这些点 可以看做一个环形
        /// 与城市初始状态需要连接
        /// </summary>
        [SerializeField]
        private Transform[] _pointInitialArray;

        /// <summary>
        /// 所有线段 的平均值
        /// </summary>
        private float _lineAverageDistance;

        /// <summary>
        /// 拖动的距离
        /// </summary>
        private float _dragDistace;

        public override void OnCreate()
        {
            // Setup order matters: InitCityLockData must fill the dictionary before
            // InitCityItemArray reads unlock levels and UpdateView chooses _firstCityIndex, which
            // Begin later uses.
            base.OnCreate();

            Adapter();
            AddListener();

            _coinDisplayer.Init(ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal, true);

            InitCityLockData();
            InitCityItemArray();
            // Wider screens give a smaller factor, so the same physical swipe moves the cities
            // about as far on any width.
            _dragMove = _dragMove * 1280 / Screen.width;
        }

        public override void OnVisible()
        {
            base.OnVisible();

            // The intro tween replays on every show, starting again from _firstCityIndex.
            Begin();

            UmengHandle.Instance.Event(UmengEvent.world, null);
        }

        public override void OnStop()
        {
            base.OnStop();
            RemoveListener();
            // Stops and unloads both audio clips after the broadcast listener and the button
            // callback are removed.
            ReleaseAsset();
        }

        public override void OnBackPressed()
        {
            OnReturnClick();
        }

        private void AddListener()
        {
            BroadcastManager.AddListener<bool>(EnumBroadcast.LoginCallPageCallback, OnLoginEvent);

            _returnBtn.SetClickCallback(OnReturnClick);
        }

        private void RemoveListener()
        {
            BroadcastManager.RemoveListener<bool>(EnumBroadcast.LoginCallPageCallback, OnLoginEvent);

            _returnBtn.RemoveClickCallback(OnReturnClick);
        }

        private void ReleaseAsset()
        {
            AudioClip[] audioArray =
                    new AudioClip[2]
                    {
                        _lockClip,
                        _waitUnLockClip,
                    };

            for (int i = 0; i < audioArray.Length; i++)
            {
                if (audioArray[i] != null)
                {
                    AudioManager.Instance.StopSound(audioArray[i]);
                    audioArray[i].UnloadAudioData();
                    audioArray[i] = null;
                }
            }
        }

        /// <summary>
        /// 画地图适配
        /// </summary>
        private void Adapter()
        {
            //位图区域 局部缩放
            if (_magnifiedArea.sizeDelta.y / UIRoot.UIRootSize.y > 1)
            {
                // Uniform shrink so the area fits the root height: an area 1600 high on a 1280
                // root gives 1 / 1.25 = 0.8. Areas no taller than the root keep their scale.
                var scaleRatio = 1 / (_magnifiedArea.sizeDelta.y / UIRoot.UIRootSize.y);
                _magnifiedArea.transform.localScale =
                    new Vector3(scaleRatio, scaleRatio, scaleRatio);
            }
        }

        /// <summary>
        /// 初始化城市 解锁数据
        /// </summary>
        private void InitCityLockData()
        {
            // Keyed by city Id. A duplicate Id in the table keeps the last row read.
            _cityDataDic = new Dictionary<string, MathWorldCityData>();

            var datas = XmlManager.Instance.MathWorldCityData.GetAllData();
            for (int i = 0; i < datas.Length; i++)
            {
                _cityDataDic[datas[i].Id] = datas[i];
            }
        }

        /// <summary>
        /// 初始化 所有城市
        /// </summary>
        private void InitCityItemArray()
        {
            // Perimeter of the closed loop, including the segment from the last point back to the
            // first. Five points give five segments, and the mean is sumDistance / 5.
            float sumDistance = 0;
            for (int i = 0; i < _pointArray.Length; i++)
            {
                int next = i + 1;
                if (next >= _pointArray.Length)
                {
                    next = 0;
                }
                //两点之间距离
                sumDistance += Vector2.Distance(_pointArray[i].transform.position, _pointArray[next].transform.position);
            }
            //平均
            _lineAverageDistance = sumDistance / _pointArray.Length;

            // Each item's CityId must be a key in the table, or the dictionary indexer throws
            // KeyNotFoundException.
            for (int i = 0; i < _cityItemArray.Length; i++)
            {
                _cityItemArray[i].Init(
                    _cityDataDic[_cityItemArray[i].CityId].UnlockLevel,
                    OnCityItemClick);
            }
            UpdateView();
        }

        /// <summary>
        /// 页面读取到 城市解锁数据 进行更新
        /// </summary>
        private void UpdateView()
        {
            // Front-city choice: the first city waiting to unlock wins, and the waiting sound
            // plays once for it. Otherwise the index comes from the last dressed city id.
            _firstCityIndex = -1;
            CityChooseState cCityState = CityChooseState.Lock;
            for (int i = 0; i < _cityItemArray.Length; i++)
            {
                cCityState = GetCityState(_cityItemArray[i].CityId);

                _cityItemArray[i].ChangeState(cCityState);
                if (cCityState == CityChooseState.WaitUnLock && _firstCityIndex == -1)
                {
                    _firstCityIndex = i;
                    AudioManager.Instance.PlaySound(_waitUnLockClip);
                }
            }

            //没有 待解锁的 那么 显示已点击过的
            if (_firstCityIndex == -1)
            {
                var lastCityId = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.LastDressCityId;
                if (!string.IsNullOrEmpty(lastCityId))
                {
                    // The id is read as a 1-based number: "3" gives index 2, and "99" with five
                    // cities clamps to 4. If the parse fails, TryParse leaves 0.
                    if (int.TryParse(lastCityId, out _firstCityIndex))
                    {
                        //将当前页面 切换到最后解锁宠物的页面
                        _firstCityIndex--;
                        _firstCityIndex = Mathf.Clamp(_firstCityIndex, 0, _cityItemArray.Length - 1);
                    }
                }
                else
                {
                    //否则 显示第一个城市
                    _firstCityIndex = 0;
                }
            }
        }

        /// <summary>
        /// 开始动画
        /// </summary>
        private void Begin()
        {
            // Rotates the ring so _firstCityIndex lands on slot 0. With 5 cities and first = 3, i
            // runs 3..7: city 3 goes to slot 0, city 0 (i = 5) to slot 2, and city 2 (i = 7) to
            // slot 4.
            _handelAble = false;
            for (int i = _firstCityIndex; i < _cityItemArray.Length + _firstCityIndex; i++)
            {
                int index = i;
                int destIndex = i - _firstCityIndex;

                if (index >= _cityItemArray.Length)
                {
                    index -= _cityItemArray.Length;
                }

                _cityItemArray[index].Index = destIndex;
                // Each city jumps to its start point, then tweens position and scale to the
                // matching track point over one second.
                _cityItemArray[index].transform.localPosition = _pointInitialArray[destIndex].transform.localPosition;
                _cityItemArray[index].transform.localScale = _pointInitialArray[destIndex].transform.localScale;

                _cityItemArray[index].transform.DOLocalMove(_pointArray[destIndex].transform.localPosition, 1);
                _cityItemArray[index].transform.DOScale(_pointArray[destIndex].transform.localScale, 1);
            }

            // Input opens again 1.1 s later, just after the one-second tweens end.
            Delay.DelayInvoke(this,
                () => { _handelAble = true; },
                1.1f, true);
        }

        /// <summary>
        /// 登录后 通知本页面
        /// </summary>
        private void OnLoginEvent(bool result)
        {
            // After a successful login, states are refreshed and the intro replays. Input is
            // unlocked either way, releasing the lock taken before the login tip was shown.
            if (result)
            {
                UpdateView();
                Begin();
            }
            _handelAble = true;
        }

        private void OnReturnClick()
        {
            if (_handelAble == false)
            {
                return;
            }

            // Input stays locked while the main menu loads, and this page closes only in the
            // menu's load-done callback.
            _handelAble = false;

            UIIntent intent =
                new UIIntent(EUITYPE.MainMenu);

            intent.LoadDoneCallback =
                (ui) =>
                {
                    UIManager.Instance.CloseUI(this);
                };

            UIManager.Instance.OpenUI(intent);

            UmengHandle.Instance.Event(UmengEvent.world_return);
        }

        /// <summary>
        /// 根据配置表 得到城市的状态
        /// </summary>
        private CityChooseState GetCityState(string cityId)
        {
            // Checks run in order: UnlockLevel -1 means Develop, an unlock already recorded means
            // UnLock, and a user level at or above the requirement means WaitUnLock. Example:
            // requirement 5, user level 7, not yet unlocked gives WaitUnLock.
            CityChooseState state = CityChooseState.Lock;

            MathWorldCityData cityData = _cityDataDic[cityId];
            if (cityData == null)
            {
                XMDebug.LogError("配置表没找到城市解锁信息 :", cityId);
                UIManager.Instance.CloseUI(this);
                return state;
            }

            if (cityData.UnlockLevel == -1)
            {
                state = CityChooseState.Develop;
            }
            else if (ProxyMathWorld.Instance.IsCityHaveUnlock(cityId))
            {
                state = CityChooseState.UnLock;
            }
            else if (ProxyPlayer.Instance.CurrentUserInfo.GameInfo.UserLevel >= cityData.UnlockLevel)
            {
                state = CityChooseState.WaitUnLock;
            }
            else
            {
                state = CityChooseState.Lock;
            }

            return state;
        }

        private void OnCityItemClick(CityChooseItem cityItem)
        {
            if (_handelAble == false)
            {
                return;
            }

            // Only the city in front (slot 0) responds. Taps on the others are ignored.
            if (cityItem.Index != 0)
            {
                return;
            }

            UmengHandle.Instance.Event(UmengEvent.world_city_enter, cityItem.CityId);

            //缓存中没有 请求网络
            if (!CmdNetStageWarring.CheckNetStage())
            {
                CmdNetStageWarring.ShowNoneNetWorkToast();
                return;
            }

            _handelAble = false;

            //未登录 就提示跳转页面
            if (!ProxyPlayer.Instance.IsLogin)
            {
                ShowLoginTip();
                return;
            }

            //根据数据重新查询状态 避免给的状态不是最新状态
            CityChooseState cheackState = GetCityState(cityItem.CityId);
            if (cityItem.State != cheackState)
            {
                cityItem.ChangeState(cheackState);
            }

            //根据点击的状态 进行不同的处理
            switch (cityItem.State)
            {
                case CityChooseState.Lock:
                    AudioManager.Instance.PlaySound(_lockClip);
                    ShowGoToLearnTip();
                    break;
                case CityChooseState.UnLock:
                    // Both request fields are reset before sending, so IGotoCity waits for this
                    // response and not an older one.
                    _requestState = RequestState.Wait;
                    _requestError = null;

                    //1 请求服务器 查询此城市 宠物拥有数据
                    ProxyMathWorld.Instance.OnSendServerRequest(
                       new GetCityArchiveRequest(cityItem.CityId,
                       (resultData) =>
                       {
                           _requestError = resultData;
                           if (resultData.ErrorCode == EERRORCODE.RequestSuccess)
                           {
                               _requestState = RequestState.Success;
                           }
                           else
                           {
                               _requestState = RequestState.Fail;
                           }
                       }));

                    StartCoroutine(IGotoCity(cityItem));
                    break;
                case CityChooseState.WaitUnLock:
                    _requestState = RequestState.Wait;
                    _requestError = null;

                    //2 解锁
                    ProxyMathWorld.Instance.OnSendServerRequest(
                        new UnlockCityRequest(
                        cityItem.CityId,
                        ProxyMathWorld.Instance.DressXmlData.GetCityUnLockDressData(cityItem.CityId),
                        (resultData) =>
                        {
                            _requestError = resultData;
                            if (resultData.ErrorCode == EERRORCODE.RequestSuccess)
                            {
                                // Success only counts when the local cache also shows the city
                                // unlocked. Otherwise the attempt is marked Fail.
                                if (ProxyMathWorld.Instance.IsCityHaveUnlock(cityItem.CityId))
                                {
                                    //设置需要解锁动画
                                    //必须在 数据上 计算是否播放解锁 由Wait状态判断
                                    //不能只在解锁请求里判断 因为 有可能下一步的查询请求会失败
                                    _isNeedPlayUnlock = true;

                                    //解锁后 马上查询进度 这样就不用考虑 是否需要下载资源
                                    _requestError = null;
                                    // _requestState stays Wait through this chained archive
                                    // request, so IGotoCity keeps waiting, and can play the unlock
                                    // animation, until the second response comes in.
                                    ProxyMathWorld.Instance.OnSendServerRequest(
                                       new GetCityArchiveRequest(cityItem.CityId,
                                       (query) =>
                                       {
                                           _requestError = query;
                                           if (query.ErrorCode == EERRORCODE.RequestSuccess)
                                           {
                                               _requestState = RequestState.Success;
                                           }
                                           else
                                           {
                                               _requestState = RequestState.Fail;
                                           }
                                       }));

                                    UmengHandle.Instance.Event(UmengEvent.world_unlock);
                                }
                                else
                                {
                                    _requestState = RequestState.Fail;
                                    XMDebug.LogError("异常：所解锁的城市id在本地缓存无记录");
                                }
                            }
                            else
                            {
                                _requestState = RequestState.Fail;
                            }
                        }));

                    StartCoroutine(IGotoCity(cityItem));
                    break;
                case CityChooseState.Develop:
                    CommonUtil.ShowToast("正在努力开发中");
                    // Develop cities only show a toast, so input is unlocked at once.
                    _handelAble = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 前往 选中的城市
        /// </summary>
        private IEnumerator IGotoCity(CityChooseItem cityItem)
        {
            float delta = 0;

            // Wait loop with a timeout. About ten seconds of frame time without a response forces
            // Fail, and fills in a NetError result if no callback has stored one. The unlock
            // animation is checked on each pass.
            while (_requestState == RequestState.Wait)
            {
                if (delta <= 10)
                {
                    delta += Time.deltaTime;
                }
                else
                {
                    if (_requestError == null)
                    {
                        _requestError = new NetResultData();
                        _requestError.ErrorCode = EERRORCODE.NetError;
                    }
                    _requestState = RequestState.Fail;
                }

                yield return IPlayUnlockAnimat(cityItem);
            }

            // Checked once more, because the unlock flag may be set on the same frame the state
            // leaves Wait.
            yield return IPlayUnlockAnimat(cityItem);

            //成功 进入
            if (_requestState == RequestState.Success)
            {
                //点击 缩放动画
                float scale = cityItem.transform.localScale.x + 0.1f;
                float scaleTime = 0.4f;
                cityItem.transform.DOScale(Vector3.one * scale, scaleTime).OnComplete(
                    () =>
                    {
                        scale -= 0.1f;
                        cityItem.transform.DOScale(Vector3.one * scale, scaleTime);
                    });
                yield return new WaitForSeconds(scaleTime * 2 - 0.2f);

                UIManager.Instance.OpenUI(EUITYPE.LoadingSimple, null);
                yield return new WaitForSeconds(0.1f);

                //检查并下载 城市资源
                MathWorldCityData cityData = XmlManager.Instance.MathWorldCityData.GetDataById(cityItem.CityId);
                // Declared first as null so the lambda can remove itself from the broadcast by
                // name.
                Callback onDownloadFail = null;
                onDownloadFail =
                    () =>
                    {
                        BroadcastManager.RemoveListener(EnumBroadcast.DownloadResFailed, onDownloadFail);
                        // On a download failure the handler stops every coroutine on this page,
                        // this one included, so the map never opens. It then resets the request
                        // state, unlocks input and closes the loading screen.
                        StopAllCoroutines();
                        _requestError = null;
                        _requestState = RequestState.Fail;
                        _handelAble = true;
                        UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);
                    };
                BroadcastManager.AddListener(EnumBroadcast.DownloadResFailed, onDownloadFail);
                // Checks the shared dress bundle together with the city's own bundle before the
                // map opens.
                yield return ResourcesHotUpdateManager.Instance.IE_CheckAndDownloadRes(
                    new string[] { "mathworld/dressasset", cityData.AssetBundleName });
                BroadcastManager.RemoveListener(EnumBroadcast.DownloadResFailed, onDownloadFail);
                UIManager.Instance.CloseUI(EUITYPE.LoadingSimple);

                UIIntent intent =
                    new UIIntent(EUITYPE.MathWorldCityMap);
                intent.PutExtra("CityId", cityItem.CityId);
                // The city map calls this once its city has loaded, and this page closes only
                // then.
                System.Action cityMapHandeAbleAble =
                    () =>
                    {
              
                        UIManager.Instance.CloseUI(this);
                    };
                intent.PutExtra("OnCityLoadDone", cityMapHandeAbleAble);

                UIManager.Instance.OpenUI(intent);
            }
            //失败
            else
            {
                // Login-related error codes go to LoginManager. Any other error shows its message
                // as a toast.
                if (!LoginManager.Instance.DealLoginException(_requestError.ErrorCode))
                {
                    CommonUtil.ShowToast(_requestError.Msg);
                }

                //复位 等待或失败状态
                _requestError = null;
                _requestState = RequestState.Fail;
                //清除上次 撑开状态
                cityItem.ChangeState(GetCityState(cityItem.CityId));

                _handelAble = true;
            }
        }

        /// <summary>
        /// 如果是等待解锁 就播放伸展动画
        /// </summary>
        private IEnumerator IPlayUnlockAnimat(CityChooseItem cityItem)
        {
            // The flag is cleared before playing so a later call does not play the animation
            // again. The wait uses the clip length the item returns, and the state is refreshed
            // afterwards.
            if (cityItem.State == CityChooseState.WaitUnLock && _isNeedPlayUnlock)
            {
                _isNeedPlayUnlock = false;
                float clipTime = cityItem.PlayUnlockAnimat();
                yield return new WaitForSeconds(clipTime);

                //更新UI
                cityItem.ChangeState(GetCityState(cityItem.CityId));
            }
        }

        private void ShowLoginTip()
        {
            UIIntent intent =
                new UIIntent(EUITYPE.TipWindow);
            intent.PutExtra("tipWindowType", TipWindowType.Normal);
            intent.PutExtra("title", "登录提示");
            intent.PutExtra("content", "为了学习进度保存和多设备共享" + "\n" + "请先登录哦");

            // Close and cancel share this callback, which unlocks input that OnCityItemClick left
            // locked.
            Callback closeCallback =
                () =>
                {
                    _handelAble = true;
                    UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                };

            intent.PutExtra("btnCloseCallback", closeCallback);
            intent.PutExtra("btnOkName", "登录");
            Callback okCallback =
                () =>
                {
                    // The login button repeats the network check, and on failure the tip stays
                    // open.
                    if (!CmdNetStageWarring.CheckNetStage())
                    {
                        CmdNetStageWarring.ShowNoneNetWorkToast();
                        return;
                    }

                    UmengHandle.Instance.Event(UmengEvent.Login_enter, "数学世界");
                    LoginManager.Instance.OpenLoginPage();
                    UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                };
            intent.PutExtra("btnOkCallback", okCallback);
            intent.PutExtra("btnCancelName", "取消");
            Callback cancelCallback =
                () =>
                {
                    closeCallback();
                };
            intent.PutExtra("btnCancelCallback", cancelCallback);

            UIManager.Instance.OpenUI(intent);
        }

        private void ShowGoToLearnTip()
        {
            UIIntent intent =
                new UIIntent(EUITYPE.TipWindow);
            intent.PutExtra("tipWindowType", TipWindowType.Normal);
            intent.PutExtra("content", "等级不够哦，快去学习吧");

            Callback closeCallback =
                () =>
                {
                    _handelAble = true;
                    UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                };

            intent.PutExtra("btnCloseCallback", closeCallback);
            intent.PutExtra("btnOkName", "去学习");
            Callback okCallback =
                () =>
                {
                    // Leaves for the level-choice page. This page and the tip close only after
                    // that page has loaded.
                    UIManager.Instance.OpenUI(EUITYPE.TeachLevelChoose, (ui) =>
                    {
                        UIManager.Instance.CloseUI(this);
                        UIManager.Instance.CloseUI(EUITYPE.TipWindow);
                    });
                };
            intent.PutExtra("btnOkCallback", okCallback);

            UIManager.Instance.OpenUI(intent);
        }

        /// <summary>
        /// 拖动处理
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (!_handelAble)
            {
                return;
            }

            // Example with average segment 200: a total drag of 450 gives lineCount 2 and t =
            // 0.25, and -450 gives -2 and 0.25, since the int cast truncates toward zero.
            _dragDistace += eventData.delta.x * _dragMove;
            ////小数计个位数
            int lineCount = (int)(_dragDistace / _lineAverageDistance);
            ////获取小数
            float t = Mathf.Abs((_dragDistace - lineCount * _lineAverageDistance) / _lineAverageDistance);
            // Each whole segment dragged shifts which city sits at slot 0. With 5 cities, first =
            // 0 and lineCount 2, the result is -2, which wraps to 3. C#'s % keeps the sign, so a
            // negative drag shifts the other way.
            int firstItemIndex = _firstCityIndex - lineCount % _cityItemArray.Length;
            SetCorrectIndexOfCircle(_cityItemArray.Length, ref firstItemIndex);

            int destIndex;
            // Walks the slots while stepping through the cities in ring order, interpolating each
            // city a fraction t toward the next slot, or the previous slot on a leftward drag. The
            // loop bound is the point count but cities are indexed modulo the city count, so both
            // arrays need the same length.
            for (int i = 0; i < _pointArray.Length; i++)
            {
                _cityItemArray[firstItemIndex].Index = i;
                destIndex = _dragDistace > 0 ? i + 1 : i - 1;
                SetCorrectIndexOfCircle(_pointArray.Length, ref destIndex);

                _cityItemArray[firstItemIndex].Move(
                    _pointArray[i],
                    _pointArray[destIndex], t);

                firstItemIndex++;
                firstItemIndex = firstItemIndex % _cityItemArray.Length;
            }

            //排序
            List<CityChooseItem> sortList =
                new List<CityChooseItem>();
            // Insertion sort by descending local y: each item goes in before the first entry whose
            // y is not above its own.
            foreach (var item in _cityItemArray)
            {
                int sortIndex = sortList.Count;
                for (int k = 0; k < sortList.Count; k++)
                {
                    //小水平面值 排前 这样 离得近的会在前遮挡后
                    if (item.transform.localPosition.y >= sortList[k].transform.localPosition.y)
                    {
                        sortIndex = k;
                        break;
                    }
                }
                sortList.Insert(sortIndex, item);
            }

            //改变层级使 Imgae遮挡顺序正确
            for (int i = 0; i < sortList.Count; i++)
            {
                // Later siblings draw on top, so the lowest city, nearest the viewer, covers the
                // ones behind it.
                sortList[i].transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// 拖动处理结束 归位于最终坐标
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (!_handelAble)
            {
                return;
            }

            //计算容器中距离第0个点的最近那个的 索引
            int minIndex = 0;
            float minDistance = float.MaxValue;
            // The city closest to slot 0 becomes the new front city. On a tie, the earlier array
            // index wins.
            for (int i = 0; i < _cityItemArray.Length; i++)
            {
                var distance =
                    Vector2.Distance(
                        _cityItemArray[i].transform.localPosition,
                        _pointArray[0].transform.localPosition);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    minIndex = i;
                }
            }

            //归位动画
            for (int i = 0; i < _cityItemArray.Length; i++)
            {
                // Cities are laid out in ring order from minIndex. This indexes _pointArray up to
                // the city count, so it needs at least that many points.
                int destIndex = i + minIndex;
                if (destIndex >= _cityItemArray.Length)
                {
                    destIndex -= _cityItemArray.Length;
                }
                if (destIndex < 0)
                {
                    destIndex = _cityItemArray.Length + destIndex;
                }

                _cityItemArray[destIndex].Index = i;
                _cityItemArray[destIndex].transform.DOLocalMove(_pointArray[i].transform.localPosition, 0.2f);
                _cityItemArray[destIndex].transform.DOScale(_pointArray[i].transform.localScale, 0.2f);
            }

            // Clearing the drag distance together with the new _firstCityIndex makes the next drag
            // start from this settled layout.
            _dragDistace = 0;
            _firstCityIndex = minIndex;
        }

        /// <summary>
        /// Wraps the index by one length only, which covers indexes from -length to 2 * length - 1.
        /// With length 5, 6 becomes 1 and -2 becomes 3.
        /// </summary>
        private void SetCorrectIndexOfCircle(int arrayLength, ref int index)
        {
            if (index >= arrayLength)
            {
                index = index - arrayLength;
            }
            if (index < 0)
            {
                index = arrayLength + index;
            }
        }
    }
}
