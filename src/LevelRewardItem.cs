/*
 * Fills one scrollable row of the level-reward list. SetData picks the claim-state widgets from
 * the AwardState, the reward text and icon from the level's coin or item reward, normal or gray
 * banners from the player's current level, and the progress slider from whether a next level
 * exists. Awake wires the row button to OnBtnClick and OnDestroy unwires it. A click hands the
 * row's DataIndex to the callback stored by the most recent SetData, so a recycled row reports its
 * current index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class LevelRewardItem : YScrollerCellView
{
    [SerializeField]
    private Image _maskImg;
    [SerializeField]
    private Image _awardIcon;
    [SerializeField]
    private Text _awardTxt;
    [SerializeField]
    private UIButton _btn;
    [SerializeField]
    private GameObject _btnGet;
    [SerializeField]
    private GameObject _btnNotGet;
    [SerializeField]
    private GameObject _btnAlreadyGet;
    [SerializeField]
    private Slider _expSlider;
    [SerializeField]
    private Image _gradeImg;
    [SerializeField]
    private Text _levelTxt;
    [SerializeField]
    private Image _bannerLeft;
    [SerializeField]
    private Image _bannerRight;
    [SerializeField]
    private Image _bannerContent;

    private Color _btnNotCanGetColor = new Color(110f / 255f, 120f / 255f, 144f / 255f, 1);
    private Color _btnWaitGetColor = new Color(252f / 255f, 228f / 255f, 84f / 255f, 1);
    private Color _btnHaveGetColor = new Color(169f / 255f, 186f / 255f, 224f / 255f, 0);

    private Color _txtNotCanGetColor = Color.white;
    private Color _txtWaitGetColor = new Color(169f / 255f, 98f / 255f, 50f / 255f);
    private Color _txtHaveGetColor = new Color(154f / 255f, 251f / 255f, 1, 1);

    private Callback<int> _clickCallback;

    private void Awake()
    {
        _btn.SetClickCallback(OnBtnClick);
    }

    private void OnDestroy()
    {
        _btn.RemoveClickCallback(OnBtnClick);
    }

    public void SetData(ResProvider resProvider, UserLevelData userLevelData, AwardState state, Callback<int> click)
    {
        _clickCallback = click;

        // For each of the three handled states, one button object is left active. The mask shows
        // only for NoCanGet, where the award text is a lighter gray than in the other two states.
        switch (state)
        {
            case AwardState.NoCanGet:
                _awardTxt.color = new Color(168f / 255f, 168f / 255f, 168f / 255f);
                _maskImg.gameObject.SetActive(true);
                _btnGet.SetActive(false);
                _btnNotGet.SetActive(true);
                _btnAlreadyGet.SetActive(false);
                break;
            case AwardState.WaitGet:
                _awardTxt.color = new Color(75f / 255f, 75f / 255f, 75f / 255f);
                _maskImg.gameObject.SetActive(false);
                _btnGet.SetActive(true);
                _btnNotGet.SetActive(false);
                _btnAlreadyGet.SetActive(false);
                break;
            case AwardState.HavedGet:
                _awardTxt.color = new Color(75f / 255f, 75f / 255f, 75f / 255f);
                _maskImg.gameObject.SetActive(false);
                _btnGet.SetActive(false);
                _btnNotGet.SetActive(false);
                _btnAlreadyGet.SetActive(true);
                break;
        }

        _levelTxt.text = "LV:" + userLevelData.Level;
        string resKey = null;
        // A positive CoinReward wins over any item reward. Otherwise the sprite key is the
        // AwardType name followed by ItemRewardId, so type Roof with id 3 looks up "Roof3".
        if (userLevelData.CoinReward > 0)
        {
            _awardTxt.text = "金币x" + userLevelData.CoinReward;
            resKey = "CoinAward";
        }
        else
        {
            AwardType awardType = (AwardType)userLevelData.ItemRewardType;
            _awardTxt.text = GetRewardItemTxtTip(awardType);
            resKey = awardType.ToString() + userLevelData.ItemRewardId;
        }
        _awardIcon.sprite = resProvider.GetSprite(resKey);
        // The icon is shown at native size but capped at 160 units tall with its aspect kept: a
        // 100x200 sprite gives a ratio of 0.8 and ends up 80x160.
        _awardIcon.SetNativeSize();
        if (_awardIcon.rectTransform.sizeDelta.y > 160)
        {
            float ratio = 160 / _awardIcon.rectTransform.sizeDelta.y;
            _awardIcon.rectTransform.sizeDelta = new Vector2(_awardIcon.rectTransform.sizeDelta.x * ratio, 160);
        }
        // Levels the player has reached, including the current one, get the normal banner and
        // grade sprites; higher levels get the Gray variants, for example row 6 while the player
        // is at level 5.
        int currentLevel = ProxyPlayer.Instance.CurrentUserInfo.GameInfo.UserLevel;
        if (currentLevel >= userLevelData.Level)
        {
            _bannerLeft.sprite = resProvider.GetSprite("BannerSide");
            _bannerRight.sprite = resProvider.GetSprite("BannerSide");
            _bannerContent.sprite = resProvider.GetSprite("BannerContent");
            _gradeImg.sprite = resProvider.GetSprite("Grade" + userLevelData.Level);
        }
        else
        {
            _bannerLeft.sprite = resProvider.GetSprite("GrayBannerSide");
            _bannerRight.sprite = resProvider.GetSprite("GrayBannerSide");
            _bannerContent.sprite = resProvider.GetSprite("GrayBannerContent");
            _gradeImg.sprite = resProvider.GetSprite("GrayGrade" + userLevelData.Level);
        }

        // The slider shows only when a next level exists, so the last level has none. It is full
        // for levels below the current one (row 3 at level 5) and empty from the current level up
        // (row 5 at level 5).
        if (XmlManager.Instance.UserLevelData.GetUserLevelDataByLevel(userLevelData.Level + 1) != null)
        {
            _expSlider.gameObject.SetActive(true);

            if (userLevelData.Level < currentLevel)
            {
                _expSlider.value = 1;
            }
            else
            {
                _expSlider.value = 0;
            }
        }
        else
        {
            _expSlider.gameObject.SetActive(false);
        }
    }

    private void OnBtnClick()
    {
        _clickCallback?.Invoke(DataIndex);
    }

    /// <summary>
    /// Maps the four listed item types to their display text; any other AwardType returns null.
    /// </summary>
    private string GetRewardItemTxtTip(AwardType awardType)
    {
        string result = null;
        switch (awardType)
        {
            case AwardType.HeadDress:
                result = "头像装扮";
                break;
            case AwardType.Roof:
                result = "屋顶";
                break;
            case AwardType.House:
                result = "房子";
                break;
            case AwardType.Decorate:
                result = "装饰物";
                break;
        }
        return result;
    }
}
