/*
 * Loads a paged banner scroller and an unpaged news scroller on the page's first enable, and sends
 * the back-button broadcast to the main menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityFramework;

public class DiscoveryPage : MonoBehaviour
{
    [SerializeField] private ADScroller _bannerADScroller;
    [SerializeField] private ADScroller _newsScroller;
    private bool _isAddListener;

    private bool _inited;

    /// <summary>
    /// The flag makes the back-press listener register once, and OnDestroy removes it only if it
    /// was added.
    /// </summary>
    private void Awake()
    {
        if (!_isAddListener)
        {
            _isAddListener = true;
            BroadcastManager.AddListener((ushort)BroadcastType.OnBackPressed, OnBackPressed);
        }
    }

    private void OnDestroy()
    {
        if (_isAddListener)
        {
            BroadcastManager.RemoveListener((ushort)BroadcastType.OnBackPressed, OnBackPressed);
            _isAddListener = false;
        }
    }
    private void OnBackPressed()
    {
        // Every listener gets the broadcast, so only an active page reacts. Setting is closed once
        // the main menu has opened.
        if (gameObject.activeSelf)
        {
            UIManager.Instance.OpenUI(EUITYPE.MainMenu, (ui) =>
            {
                UIManager.Instance.CloseUI(EUITYPE.Setting);
            });
        }
    }

    private void OnEnable()
    {
        // Data load only on the first enable; later enables leave both scrollers as they were.
        if (!_inited)
        {
            Refresh();
            _inited = true;
        }
    }

    private void Refresh()
    {
        var userType = ProxyPlayer.Instance.CurrentUserType;
        List<NetAdInfo> bannerAds = ProxyNetData.Instance.DiscoveryInfo.GetBannerAds(userType, true);
        List<NetAdInfo> news = ProxyNetData.Instance.DiscoveryInfo.GetNews(userType, true);
        _bannerADScroller.Init(bannerAds, OnADClick, true);
        _newsScroller.Init(news, OnADClick, false);
    }
    private void OnADClick(NetAdInfo info)
    {
        info.OnAdClick();
    }
}
