/*
 * Displays one land plot of the city map as roof, house and numbered decoration images, and
 * reports clicks on it to whoever called Init. Init must run before use: it wires the button,
 * stores the callback and hides every image. UpdateView fills the images from a LandArchive,
 * looking up each sprite by dress type and id, and falls back to ClearView when it is given null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MathWorld
{
    public class CityLandItem : MonoBehaviour
    {
        /// <summary>
        /// Key that is matched against the city archive and against land update events.
        /// </summary>
        public string LandId;

        [SerializeField] private Animator _houseAnimator;
        [SerializeField] private Image _clickArea;

        private UIButton _btn;
        [SerializeField] private Image _roofImg;
        [SerializeField] private Image _houseImg;
        [SerializeField] private Image[] _decorateImg;
        private Action<CityLandItem> _clickCallback;

        private void OnDestroy()
        {
            if (_btn != null)
            {
                _btn.RemoveClickCallback(OnBtnClick);
            }
        }

        //传入回调，当点击地块时
        public void Init(Action<CityLandItem> clickCallback)
        {
            _btn = GetComponent<UIButton>();
            _btn.SetClickCallback(OnBtnClick);
            _clickCallback = clickCallback;
            // Pixels with alpha below 0.3 take no clicks, so only the visible shapes of the click
            // area and the house respond.
            _clickArea.alphaHitTestMinimumThreshold = 0.3f;
            _houseImg.alphaHitTestMinimumThreshold = 0.3f;
            ClearView();
        }

        private void OnBtnClick()
        {
            if (_clickCallback != null)
            {
                _clickCallback(this);
            }
        }

        public void UpdateView(LandArchive landArchive)
        {
            if (landArchive != null)
            {
                SetImage(_roofImg, LandDressType.Roof, landArchive.RoofId);
                SetImage(_houseImg, LandDressType.House, landArchive.HouseId);

                // Decoration slots map to string keys starting at "1": slot 0 reads key "1", slot
                // 1 reads key "2", and a missing key hides that slot.
                for (int i = 0; i < _decorateImg.Length; i++)
                {
                    string decorate;
                    if (landArchive.DecorateDic.TryGetValue((i + 1).ToString(), out decorate))
                    {
                        SetImage(_decorateImg[i], LandDressType.Decorate, decorate);
                    }
                    else
                    {
                        SetImage(_decorateImg[i], LandDressType.Decorate, null);
                    }
                }
            }
            else
            {
                ClearView();
            }
        }

        public void ClearView()
        {
            _roofImg.sprite = null;
            _roofImg.gameObject.SetActive(false);
            _houseImg.sprite = null;
            _houseImg.gameObject.SetActive(false);
            foreach (var item in _decorateImg)
            {
                item.sprite = null;
                item.gameObject.SetActive(false);
            }
        }

        private void SetImage(Image img, LandDressType landDress, string id)
        {
            // A null or empty id clears and hides the image; a non-empty id with no matching
            // sprite only hides it.
            if (!string.IsNullOrEmpty(id))
            {
                var sprite = ProxyMathWorld.Instance.GetDressSprite(landDress, id);
                if (sprite != null)
                {
                    img.sprite = sprite;
                    img.gameObject.SetActive(true);
                }
                else
                {
                    img.gameObject.SetActive(false);
                }
            }
            else
            {
                img.sprite = null;
                img.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Reads the sprite that SetImage assigns or that ClearView and SetImage clear.
        /// </summary>
        public bool IsHaveHouse()
        {
            return _houseImg.sprite != null;
        }

        public void ShakeHouse()
        {
            // Fires the animator's "Shake" trigger; CityMapLayout calls this on a randomly chosen
            // plot that has a house.
            _houseAnimator.SetTrigger("Shake");
        }
    }
}
