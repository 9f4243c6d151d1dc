/*
 * Paged popup of activity ads. When it becomes visible it scales the view to fit and creates one
 * TipActivityItem per activity from the network ad data. It then gives the item count to the
 * scroll module, whose page callback updates the "current/total" label. If there is no data, it
 * shows a toast and closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class UITipActivity : UIBase
{
    [SerializeField] Button returnBtn;

    [SerializeField] RectTransform visibleArea;
    [SerializeField] GridLayoutGroup itemParentGroup;
    [SerializeField] TipActivityItem itemPrefab;

    List<TipActivityItem> activityList = new List<TipActivityItem>();
    [SerializeField] private Text currentAgeTxt;
    [SerializeField] private ScrollActivityModul scrollModule;

    public override void OnCreate()
    {
        base.OnCreate();
    }
    
    public override void OnVisible()
    {
        base.OnVisible();

        ScreeAdaptive();

        if (InitActivityInfo())
        {
            // SetPageARR does not fire the callback itself, so the label for the first page is set
            // explicitly right after.
            scrollModule.SetPageARR(activityList.Count,SetPageTxt);
            SetPageTxt(0);
            AddListener();
        }
        else
        {
            CommonUtil.ShowToast("当前没有活动哦!");
            UIManager.Instance.CloseUI(this);
        }
    }

    public override void OnBackPressed()
    {
        _handelAble = false;
        UIManager.Instance.CloseUI(this);
    }
    

    private void AddListener()
    {
        returnBtn.onClick.AddListener(OnReturnClick);
    }

    private void OnReturnClick()
    {
        // The flag is cleared before closing, so a second click during the close does nothing.
        if (_handelAble)
        {
            _handelAble = false;
            UIManager.Instance.CloseUI(this);
        }
    }
    
    private void ScreeAdaptive()
    {
        // Shrinks the visible area when one cell is wider than it. For example, a 600-wide area
        // with 800-wide cells is scaled by 0.75. Wider areas are left alone.
        float temp = visibleArea.rect.width / itemParentGroup.cellSize.x;
        if (temp < 1f)
            visibleArea.transform.localScale *= temp;
    }

    //广告是否init
    private bool InitActivityInfo()
    {
        // Returns false, and creates no items, when the ad data is not loaded yet or the list is
        // empty.
        if (ProxyNetData.Instance.HomeAdInited)
        {
            EUSERTYPE userType = ProxyPlayer.Instance.CurrentUserType;

            List<NetAdInfo> adList = ProxyNetData.Instance.HomeAdInfo.GetActivityList(userType, true);
            if (adList.Count > 0)
            {
                for (int i = 0; i < adList.Count; i++)
                {
                    TipActivityItem item = Instantiate(itemPrefab.gameObject, itemParentGroup.transform).GetComponent<TipActivityItem>();
                    item.gameObject.SetActive(true);
                    item.SetActivityInfo(adList[i]);

                    activityList.Add(item);
                }
                return true;
            }
        }
        return false;
    }

    private void SetPageTxt(int i)
    {
        // Shows a 1-based page number, so index 0 of 3 items reads "1/3".
        currentAgeTxt.text = (i + 1) + "/" + activityList.Count;
    }
}
