/*
 * Fills one ad list cell from a NetAdInfo. SetData writes the truncated title and description,
 * shows at most one tag badge by icon type, and starts a picture load whose callback swaps the
 * placeholder for the texture. The click callback is registered once in Awake and removed in
 * OnDestroy, and it forwards the stored ad info to the callback given to SetData.
 */
using UnityEngine;
using UnityEngine.UI;

public class ADItem : MonoBehaviour
{
    [SerializeField]
    private RawImage _img;

    [SerializeField]
    private GameObject _imgDefault;

    [SerializeField]
    private Text _txtTitle;
    
    [SerializeField]
    private int _titleCntMax = 22;
    
    [SerializeField]
    private Text _txtDesc;

    [SerializeField]
    private int _descCntMax = 72;
    
    [SerializeField]
    private GameObject[] _tag;
    
    [SerializeField]
    private UIButton _btn;
    
    private NetAdInfo _adInfo;
    private Callback<NetAdInfo> _onClick;
    /// <summary>
    /// Keeps the click callback from being registered or removed twice.
    /// </summary>
    private bool _isAddListener = false;

    private void Awake()
    {
        if (!_isAddListener)
        {
            _isAddListener = true;
            _btn.SetClickCallback(OnClick);
        }
    }

    private void OnDestroy()
    {
        if (_isAddListener)
        {
            _btn.RemoveClickCallback(OnClick);
            _isAddListener = false;
        }
    }

    public void SetData(NetAdInfo info, Callback<NetAdInfo> onClick)
    {
        _adInfo = info;
        _onClick = onClick;

        // The placeholder stays visible until OnImgLoadDone gets a non-null texture, so a failed
        // load leaves it showing.
        _imgDefault.SetActive(true);
        _img.gameObject.SetActive(false);
        info.GetPic(OnImgLoadDone);

        _txtTitle.text = StringTools.GetEllipsisedString(info.Title, _titleCntMax);
        if (_txtDesc != null)
        {
            _txtDesc.text = StringTools.GetEllipsisedString(info.Desc, _descCntMax);
        }

        // Every tag is hidden first so a reused cell keeps no old badge. IconType values outside
        // the four cases show none. Indices 0 to 3 must exist in _tag.
        for (int i = 0; i < _tag.Length; i++)
        {
            _tag[i].SetActive(false);
        }
        switch (info.IconType)
        {
            case EICONTYPE.New:
                _tag[0].SetActive(true);
                break;
            case EICONTYPE.Hot:
                _tag[1].SetActive(true);
                break;
            case EICONTYPE.Rec:
                _tag[2].SetActive(true);
                break;
            case EICONTYPE.Hd:
                _tag[3].SetActive(true);
                break;
        }
    }

    private void OnImgLoadDone(Texture2D pic)
    {
        // A destroyed Unity RawImage also compares equal to null, so a callback that arrives after
        // teardown does nothing.
        if (pic != null && _img != null)
        {
            _img.texture = pic;
            _img.gameObject.SetActive(true);
            _imgDefault.SetActive(false);
        }
    }

    private void OnClick()
    {
        _onClick?.Invoke(_adInfo);
    }
}
