/*
 * One activity tile. Its button stays disabled until SetActivityInfo supplies an ad record. The ad
 * picture then loads through a callback and replaces the placeholder image, and clicks are
 * forwarded to the ad's click handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class TipActivityItem : MonoBehaviour
{
    [SerializeField] RawImage icon;
    private NetAdInfo activityInfo;
    [SerializeField] private Button activityBtn;
    [SerializeField] private Image defaultImg;

    void Awake()
    {
        activityBtn.onClick.AddListener(OnActivityClick);
        activityBtn.interactable = false;
    }

    public void SetActivityInfo(NetAdInfo _activityInfo)
    {
        this.activityInfo = _activityInfo;
        InitIcon();
        activityBtn.interactable = true;
    }
    
    private void InitIcon()
    {
        activityInfo.GetPic((Texture2D texture2D) =>
        {
            // The picture can arrive after this tile's icon is gone, so both the texture and the
            // icon are checked before use.
            if (texture2D != null && icon != null)
            {
                icon.texture = texture2D;
                defaultImg.gameObject.SetActive(false);
            }
        });
    }
    
    private void OnActivityClick()
    {
        if (activityInfo != null)
            activityInfo.OnAdClick();
    }
}
