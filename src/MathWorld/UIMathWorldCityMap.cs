/*
 * Runs the city map screen: it loads the chosen city's prefab, lets the player open the decoration
 * editor for a land plot, and plays a celebration when the city becomes complete. GetIntentHandle
 * reads the city id and waits for the dress provider before loading and instantiating the city
 * prefab. LoadCityDone initialises the layout, records whether the city is already complete,
 * enables input and may show a one-time guide. A plot click must pass a network check and a server
 * request before the DIY screen opens, and OnResume compares completion before and after that
 * visit. _handelAble gates input and is cleared while a screen change or effect is in progress.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

namespace MathWorld
{
    public class UIMathWorldCityMap : UIBase
    {
        /// <summary>
        /// PlayerPrefs key whose value 0 means the guide has not been shown yet.
        /// </summary>
        private string _guideKey = $"MathWorldCityMapGuide";
        [SerializeField] private UIButton _returnBtn;//狐狸导航按钮

        private string _cityId;
        private CityMapLayout _cityMapLayout;

        [SerializeField] private GameObject _completionEffectPrefab;//完成地图特效Prefab
        /// <summary>
        /// Completion state last recorded; OnResume compares against it to catch the change from
        /// incomplete to complete.
        /// </summary>
        private bool _isCompletion;
        [SerializeField] private AudioClip _completionClip;//完成时的音效

        private System.Action _onCityLoadDoneCallback;

        //引导
        [SerializeField] private GameObject _guidePanel;
        [SerializeField] private Button _guideClickBtn;

        /// <summary>
        /// Plot whose LandId is passed to the DIY screen once the server request succeeds.
        /// </summary>
        private CityLandItem _currentClickLand;
        /// <summary>
        /// Set only after the DIY screen has loaded, so the next OnResume is treated as a return
        /// from it; it also decides how OnLoginEvent leaves.
        /// </summary>
        private bool _isOpenDiy;
        private AudioClip _bgm;

        public override void OnCreate()
        {
            base.OnCreate();
            LoadBgm();
        }

        protected override void GetIntentHandle(UIIntent intent)
        {
            base.GetIntentHandle(intent);
            _cityId = intent.GetExtra("CityId") as string;
            if (string.IsNullOrEmpty(_cityId))
            {
                ExceptionHandle("异常:进入城市界面id为空");
                return;
            }

            _onCityLoadDoneCallback = intent.GetExtra("OnCityLoadDone") as System.Action;
            ProxyMathWorld.Instance.GetDressProvider(GetDressProviderDone);
            AddListener();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Input stays off while the city prefab is still loading or has failed to load.
            if (_cityMapLayout == null)
            {
                _handelAble = false;
            }

            if (_isOpenDiy)
            {
                var beforIsCompletion = _isCompletion;
                CityArchive cityArchive = GetCityArchive();
                // Completion is measured against the number of plots in the layout.
                _isCompletion = cityArchive != null ? cityArchive.IsCompletion(_cityMapLayout.LandItemArray.Length) : false;

                //由未完成状态进入到全部完成时
                if (!beforIsCompletion&&_isCompletion)
                {
                    _handelAble = false;
                    StartCoroutine(ICompletionEffect());
                }
            }
            // Reset on every resume, so only the first resume after the DIY screen checks
            // completion.
            _isOpenDiy = false;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            RemoveListener();

            if(_completionClip!=null)//释放完成音效
            {
                _completionClip.UnloadAudioData();//释放加载音频
                _completionClip = null;//赋值为空
            }

            // Music is stopped and the common track started before _bgm is unloaded, so the clip
            // is no longer the one playing when its data is released.
            UnityFramework.AudioManager.Instance.StopMusic();//停止播放背景音乐
            GameManager.Instance.PlayCommonBgm(); //播放通用背景音乐
            if (_bgm != null)//释放背景音乐
            {
                _bgm.UnloadAudioData();//释放声音剪辑
                _bgm = null;//赋值为空
            }

            ProxyMathWorld.Instance.ReleaseDressProvider();
        }

        public override void OnBackPressed()
        {
            // Back is ignored while the guide panel is up, so the guide can only be dismissed
            // through its button.
            if (!_guidePanel.activeSelf)
            {
                OnReturnClick();
            }
        }

        private void AddListener()
        {
            BroadcastManager.AddListener<bool>(BroadcastEvent.LevelResLoginHandle, OnLoginEvent);//监听登录事件

            //修改土地事件
            BroadcastManager.AddListener<string, string>(BroadcastEvent.MathWorldUpdateLand, OnUpdateLandEvent);

            _returnBtn.SetClickCallback(OnReturnClick);//添加返回按钮的监听
        }

        private void RemoveListener()
        {
            BroadcastManager.RemoveListener<bool>(BroadcastEvent.LevelResLoginHandle, OnLoginEvent);

            BroadcastManager.RemoveListener<string, string>(BroadcastEvent.MathWorldUpdateLand, OnUpdateLandEvent);
            _returnBtn.RemoveClickCallback(OnReturnClick);
        }

        private void GetDressProviderDone(bool result)//获取装扮资源成功则加载城市地图
        {
            if (result)
            {
                LoadCity();
            }
            else
            {
                ExceptionHandle("异常:获取装扮资源为空！");
            }
        }

        private void LoadCity()//加载城市地图
        {
            // The city id from the intent selects the config row whose bundle and prefab names are
            // then loaded with hot update enabled.
            MathWorldCityData cityConfigData = XmlManager.Instance.MathWorldCityData.GetDataById(_cityId);//根据id找到城市
            AssetItem assetItem = new AssetItem(cityConfigData.AssetBundleName, cityConfigData.PrefabName);//根据AssetBundleName和PrefabName创建资源项
            assetItem.SetHotUpdate(true).SetFinishCallBack(asset =>
            {
                if (asset.AssetStage == EASSETSTAGE.LOADASSET_SCCUESS)//资源加载成功
                {
                    GameObject go = Instantiate(asset.AssetObjectDic[asset.AssetNameList[0]] as GameObject, transform);//将城市预设实例化到界面下
                    // Making it the first sibling places the map behind the screen's other
                    // children, such as the return button and the guide panel.
                    go.transform.SetAsFirstSibling();

                    _cityMapLayout = go.GetComponent<CityMapLayout>();

                    LoadCityDone(true);

                    // The asset item is unloaded after instantiation, and the instance stays in
                    // the scene.
                    ResourcesManager.Instance.UnLoad(assetItem);
                }
                else
                {
                    LoadCityDone(false);
                }
            });
            ResourcesManager.Instance.Load(assetItem);
        }

        private void LoadCityDone(bool result)
        {
            if (result)
            {
                // The click callback reaches CityMapLayout, which hands it on to every plot.
                _cityMapLayout.Init(GetCityArchive(), OnLandClickCallback);//用城市存档初始化地图布局，并传入土地点击回调
                // The caller's callback runs after the map is drawn but before completion is
                // recorded and input is enabled.
                _onCityLoadDoneCallback?.Invoke();
                CityArchive cityArchive = GetCityArchive();
                _isCompletion = cityArchive != null ? cityArchive.IsCompletion(_cityMapLayout.LandItemArray.Length) : false;
                _handelAble = true;
                ShowGuide();
            }
            else
            {
                ExceptionHandle("异常:数学世界城市资源加载失败,Id：" + _cityId);
            }
        }

        private bool ShowGuide()//显示引导
        {
            bool show = false;
            // GetInt returns 0 for a missing key, so the first visit shows the guide.
            if (PlayerPrefs.GetInt(_guideKey) == 0)//未显示过引导
            {
                if (_cityMapLayout.LandItemArray != null && _cityMapLayout.LandItemArray.Length > 0)//地图布局的土地不为空
                {
                    CityLandItem landItem = null;
                    // With at least two plots the second one is the guide target; otherwise the
                    // only plot is used.
                    if (_cityMapLayout.LandItemArray.Length > 1)//土地数量大于1
                    {
                        landItem = _cityMapLayout.LandItemArray[1];//引导建筑物item 为地图布局第二个
                    }
                    else
                    {
                        landItem = _cityMapLayout.LandItemArray[0];//否则是地图布局第1个
                    }

                    GameObject go = Instantiate(landItem.gameObject, _guidePanel.transform);//在引导面板下实例化土地副本
                    go.transform.SetAsFirstSibling();//设置为引导面板的第一个子物体
                    go.GetComponent<RectTransform>().sizeDelta = landItem.GetComponent<RectTransform>().sizeDelta;//引导的大小 = item的大小
                    go.transform.position = landItem.transform.position;//引导的位置 = item的位置
                    // The copy's scale combines the plot's x scale with its parent's. For example,
                    // a plot at 1 inside a layout scaled to about 1.22 by CityMapLayout gives
                    // about 1.22, and the guide button's size becomes the plot size times that
                    // scale.
                    go.transform.localScale = (landItem.transform.localScale.x * landItem.transform.parent.localScale.x) * Vector3.one;//Item的放缩
                    _guideClickBtn.GetComponent<RectTransform>().sizeDelta = landItem.GetComponent<RectTransform>().sizeDelta*(Vector2)go.transform.localScale;//设置引导btn的大小 = item的大小*缩放
                    _guideClickBtn.transform.position = go.transform.position;//引导按钮的位置 = 引导的位置

                    _guideClickBtn.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        // Invoking the original plot's button runs the normal click path,
                        // including the network check in OnLandClickCallback.
                        landItem.GetComponent<Button>().onClick.Invoke();//触发item的按钮点击
                        _guidePanel.gameObject.SetActive(false);//隐藏引导面板
                        Destroy(go);
                    });
                    _guidePanel.SetActive(true);//显示引导面板
                    // The copy is only visual; disabling its Button and CityLandItem keeps it from
                    // handling clicks itself.
                    go.GetComponent<Button>().enabled = false;//禁用副本的按钮
                    go.GetComponent<CityLandItem>().enabled = false;//禁用副本的CityLandItem组件

                    // The key is saved as soon as the guide appears, so it is not shown again even
                    // if the player leaves without tapping it.
                    PlayerPrefs.SetInt(_guideKey, 1);//记录引导已显示
                    PlayerPrefs.Save();//玩家偏好保存
                    show = true;//已显示
                }
            }
            return show;     
        }

        private void OnReturnClick()
        {
            if (_handelAble)
            {
                // Cleared before opening so repeated taps cannot open the list twice; this screen
                // closes only once the list has loaded.
                _handelAble = false;
                UIIntent intent = new UIIntent(EUITYPE.MathWorldCityList);
                intent.LoadDoneCallback = ui =>
                {
                    UIManager.Instance.CloseUI(this);
                };
                UIManager.Instance.OpenUI(intent);
            }
        }

        private CityArchive GetCityArchive()//返回城市存档
        {
            return ProxyMathWorld.Instance.GetCityArchive(_cityId);
        }

        private void OnLandClickCallback(CityLandItem landItem)
        {
            if (_handelAble)
            {
                // Without a network the click is refused and input stays enabled.
                if (!CmdNetStageWarring.CheckNetStage())
                {
                    CmdNetStageWarring.ShowNoneNetWorkToast();
                    return;
                }
                // Input stays off until the request answers: on success it is re-enabled once the
                // DIY screen loads, and on failure it is re-enabled at once.
                _handelAble = false;
                _currentClickLand = landItem;
                ProxyMathWorld.Instance.OnSendServerRequest(new GetDressAssetRequest(OnGetDressAssetRequestDone));
            }
        }

        private void OnGetDressAssetRequestDone(NetResultData resultData)
        {
            if (resultData.ErrorCode == EERRORCODE.RequestSuccess)
            {
                UIIntent intent = new UIIntent(EUITYPE.MathWorldDIY);
                intent.PutExtra("CityId", _cityId);
                intent.PutExtra("LandId", _currentClickLand.LandId);
                intent.LoadDoneCallback = ui =>
                {
                    _isOpenDiy = true;
                    _handelAble = true;
                };
                UIManager.Instance.OpenUI(intent);
            }
            else
            {
                // Login errors are left to the login manager; any other error shows the server's
                // message.
                if (!LoginManager.Instance.DealLoginException(resultData.ErrorCode))//不是登录异常时提示
                {
                    CommonUtil.ShowToast(resultData.Msg);
                }
                _handelAble = true;
                XMDebug.LogError("获取用户服务端装扮物数量失败!");
            }
        }

        //登录相关处理事件
        private void OnLoginEvent(bool result)
        {
            if (result)
            {
                // Input is turned off because this screen is about to close either way.
                _handelAble = false;
                //如果正在操作diy界面，则直接退出当前界面，否则返回模块界面
                if (_isOpenDiy)
                {
                    UIManager.Instance.CloseUI(this);
                }
                else
                {
                    UIIntent intent = new UIIntent(EUITYPE.MathWorldCityList);
                    intent.LoadDoneCallback = ui =>
                    {
                        UIManager.Instance.CloseUI(this);
                    };
                    UIManager.Instance.OpenUI(intent);
                }
            }
        }

        private void OnUpdateLandEvent(string cityId, string landId)
        {
            // Events for other cities are ignored; a missing archive or land entry clears that
            // plot.
            if (_cityId == cityId)
            {
                CityArchive cityArchive = GetCityArchive();
                LandArchive landArchive = cityArchive != null ? cityArchive.GetLandArchiveInfo(landId) : null;
                _cityMapLayout.UpdateLand(landId, landArchive);
            }
        }

        private IEnumerator ICompletionEffect()
        {
            // Two copies of the effect are staggered, with the second activated maxDuration − 1
            // seconds after the first.
            var particle1 = Instantiate(_completionEffectPrefab, transform);
            var particle2 = Instantiate(_completionEffectPrefab, transform);
            particle2.gameObject.SetActive(false);
            UnityFramework.AudioManager.Instance.PlaySound(_completionClip, false);

            float maxDuration=0;
            foreach (var item in particle1.GetComponentsInChildren<ParticleSystem>())
            {
                if (item!=null)
                {
                    // The longest child particle system sets the timing, measured as duration plus
                    // startDelayMultiplier.
                    if (item.main.duration+item.main.startDelayMultiplier>maxDuration)
                    {
                        maxDuration = item.main.duration + item.main.startDelayMultiplier;
                    }
                }
            }

            // Example: a longest system of 3 s with a delay of 0.5 gives a maxDuration of 3.5. The
            // second copy starts after 2.5 s, the first is switched off for one frame and back on
            // 2.5 s later, and both are destroyed 4 s after that, when input returns.
            yield return new WaitForSeconds(maxDuration-1f);
            particle2.gameObject.SetActive(true);
            yield return new WaitForSeconds(maxDuration - 1f);

            particle1.gameObject.SetActive(false);
            yield return null;
            particle1.gameObject.SetActive(true);

            yield return new WaitForSeconds(maxDuration+0.5f);
            Destroy(particle1);
            Destroy(particle2);
            _handelAble = true;
        }

        /// <summary>
        /// Any setup failure logs the message, disables input and returns to the main menu, closing
        /// this screen once the menu has loaded.
        /// </summary>
        private void ExceptionHandle(string msg)
        {
            XMDebug.LogError(msg);
            _handelAble = false;
            UIIntent intent = new UIIntent(EUITYPE.MainMenu);
            intent.LoadDoneCallback = ui =>
            {
                UIManager.Instance.CloseUI(this);
            };
            UIManager.Instance.OpenUI(intent);
        }

        //加载背景音乐并播放
        private void LoadBgm()
        {
            // Loading starts in OnCreate independently of the city load, and playback begins in
            // OnBgmLoaded.
            AssetItem assetItem = new AssetItem("audio/bgm", "MathCityBgm");
            assetItem.SetHotUpdate(true).SetFinishCallBack(OnBgmLoaded);
            ResourcesManager.Instance.Load(assetItem);
        }

        private void OnBgmLoaded(AssetItem item)//背景音乐加载完成后播放
        {
            if (item == null)
            {
                Debug.LogError("背景音乐资源加载失败");
                return;
            }

            if (item.AssetStage == EASSETSTAGE.LOADASSET_SCCUESS)
            {
                // The clip is kept in _bgm so OnDestroy can release it, while the asset item
                // itself is unloaded later through Delay.DelayInvoke.
                _bgm = item.AssetObjectDic[item.AssetNameList[0]] as AudioClip;
                AudioManager.Instance.PlayMusic(_bgm);
                AudioManager.Instance.PlayMusic();
                Delay.DelayInvoke(CoroutineManager.Instance, () =>
                {
                    ResourcesManager.Instance.UnLoad(item);
                }, 5, true);
            }
            else
            {
                Debug.LogError("背景音乐资源加载失败:" + item.AssetBundleName);
            }
        }
    }
}
