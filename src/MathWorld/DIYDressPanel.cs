/*
 * Shows a land plot's roof, house and numbered decoration slots, and lets dragged dress items be
 * previewed on them before confirming. Init stores the ids and callbacks, picks a ground sprite
 * from the city id and loads the saved archive through UpdateView, which also builds
 * PreviewArchive as the working copy. While dragging, DragHandle highlights the target zones.
 * DragUpHandle then decides whether the drop landed in a zone, writes it into PreviewArchive and
 * shows the confirm and undo buttons. Pressing a previewed decoration lifts it back into a drag
 * and remembers it in _lastDrag, so a missed drop restores it. Confirm hands off to the caller;
 * DressResult or undo reloads the saved state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityFramework;

namespace MathWorld
{
    public class DIYDressPanel : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField]
        Image _roofImg;
        [SerializeField]
        Image _houseImg;
        [SerializeField]
        Image[] _decorateImg;
        /// <summary>
        /// Area checked by DragHandle to decide whether drop-zone highlights show.
        /// </summary>
        [SerializeField]
        RectTransform _areaCheck;
        /// <summary>
        /// Drop zones; a point inside any child rect also counts as a hit through
        /// RectangleContainsScreenPoint.
        /// </summary>
        [SerializeField]
        RectTransform _roofConstituency;
        [SerializeField]
        RectTransform _houseConstituency;
        [SerializeField]
        RectTransform[] _decorateConstituency;
        /// <summary>
        /// Indexed by numeric city id minus one, clamped to the array.
        /// </summary>
        [SerializeField]
        Sprite[] _groundArray;
        [SerializeField]
        Image _groundImg;
        [SerializeField]
        UIButton _okBtn;
        [SerializeField]
        UIButton _undoBtn;
        [SerializeField]
        Animator _finishAnimat;

        string _landId;
        string _cityId;
        Action _clickDressCallback;
        Action _undoDressCallback;

        /// <summary>
        /// Working copy that previews edit; rebuilt on every UpdateView.
        /// </summary>
        public LandArchive PreviewArchive { get; private set; }
        /// <summary>
        /// Gate checked before undo, confirm and press handling; when it returns false those inputs
        /// are ignored.
        /// </summary>
        Func<bool> _getHandelAble;

        (LandDressType, string, string) _lastDrag;

        /// <summary>
        /// Invoked when a previewed decoration is lifted, with its data and the id saved in that
        /// slot (null if none).
        /// </summary>
        Action<MathWorldDressData, string> _onDressPanelDressDrag;
        /// <summary>
        /// Zero-based slots that received a preview since the last reset; only these can be lifted
        /// in OnPointerDown. Cleared on undo and DressResult.
        /// </summary>
        List<int> _canDragDecorateIndex = new List<int>();

        public void Init(string cityId, string landId, Action dressCallback, Action undoDressCallback, Func<bool> getHandelAble, Action<MathWorldDressData, string> onDressPanelDressDrag)
        {
            _cityId = cityId;
            _landId = landId;
            _clickDressCallback = dressCallback;
            _undoDressCallback = undoDressCallback;
            _onDressPanelDressDrag = onDressPanelDressDrag;
            _getHandelAble = getHandelAble;
            _okBtn.SetClickCallback(OnOKClick);
            _undoBtn.SetClickCallback(OnUndoClick);

            // Buttons stay hidden until a drop lands in a zone.
            OperateBtnActive(false);

            int cityIntId = 0;
            // A non-numeric city id leaves 0, which the clamp turns into index 0. City "3" uses
            // sprite 2; "99" with 4 sprites uses sprite 3.
            int.TryParse(_cityId, out cityIntId);

            _groundImg.sprite = _groundArray[Mathf.Clamp(cityIntId - 1, 0, _groundArray.Length - 1)];
            _groundImg.gameObject.SetActive(true);

            // All zone highlights start off.
            SetConstituency(LandDressType.Decorate, false);
            SetConstituency(LandDressType.Roof, false);
            SetConstituency(LandDressType.House, false);

            UpdateView();
        }

        void OnDestroy()
        {
            _okBtn.RemoveClickCallback(OnOKClick);
            _undoBtn.RemoveClickCallback(OnUndoClick);
        }

        /// <summary>
        /// Both buttons share visibility; IsHaveWaitKeep reads the confirm button to tell whether a
        /// preview is pending.
        /// </summary>
        void OperateBtnActive(bool active)
        {
            _okBtn.gameObject.SetActive(active);
            _undoBtn.gameObject.SetActive(active);
        }

        /// <summary>
        /// Reloading from the saved archive drops every preview and rebuilds PreviewArchive.
        /// </summary>
        void OnUndoClick()
        {
            if (_getHandelAble.Invoke())
            {
                OperateBtnActive(false);
                UpdateView();
                _undoDressCallback?.Invoke();
                UmengHandle.Instance.Event(UmengEvent.world_diy_button, "取消");
                _canDragDecorateIndex.Clear();
            }
        }

        /// <summary>
        /// Buttons stay visible here; they are hidden and the view reloaded only when DressResult
        /// is called.
        /// </summary>
        void OnOKClick()
        {
            if (_getHandelAble.Invoke())
            {
                _clickDressCallback?.Invoke();
                UmengHandle.Instance.Event(UmengEvent.world_diy_button, "打钩");   
            }
        }

        /// <summary>
        /// Decoration image i shows the archive key i+1, e.g. _decorateImg[0] shows key "1"; a
        /// missing key hides that image.
        /// </summary>
        public void UpdateView()
        {
            LandArchive archive = ProxyMathWorld.Instance.GetLandArchive(_cityId, _landId);

            if (archive != null)
            {
                SetImage(_roofImg, LandDressType.Roof, archive.RoofId);
                SetImage(_houseImg, LandDressType.House, archive.HouseId);
                for (int i = 0; i < _decorateImg.Length; i++)
                {
                    string key = null;
                    if (archive.DecorateDic.TryGetValue((i + 1).ToString(), out key))
                    {
                        SetImage(_decorateImg[i], LandDressType.Decorate, key);
                    }
                    else
                    {
                        SetImage(_decorateImg[i], LandDressType.Decorate, null);
                    }
                }

                // A new LandArchive is built from the saved one's hashtable form, and previews
                // write to that object.
                PreviewArchive = new LandArchive(archive.ToHashtable());
            }
            else
            {
                // With no saved archive, previews start from an empty archive for this land and
                // every image is hidden.
                PreviewArchive = new LandArchive(_landId);
                ClearView();
            }
        }

        public void ClearView()
        {
            _roofImg.sprite = null;
            _roofImg.gameObject.SetActive(false);

            _houseImg.sprite = null;
            _houseImg.gameObject.SetActive(false);

            foreach (var one in _decorateImg)
            {
                one.sprite = null;
                one.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A null or empty id hides the image, which is how slots are cleared.
        /// </summary>
        void SetImage(Image img, LandDressType landDress, string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                img.sprite = ProxyMathWorld.Instance.GetDressSprite(landDress, id);
                img.gameObject.SetActive(true);
            }
            else
            {
                img.sprite = null;
                img.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Decorate toggles every decoration zone together.
        /// </summary>
        void SetConstituency(LandDressType dressType, bool active)
        {
            switch (dressType)
            {
                case LandDressType.Roof:
                    _roofConstituency.gameObject.SetActive(active);
                    break;
                case LandDressType.House:
                    _houseConstituency.gameObject.SetActive(active);
                    break;
                case LandDressType.Decorate:
                    foreach (var one in _decorateConstituency)
                    {
                        one.gameObject.SetActive(active);
                    }
                    break;
            }
        }

        /// <summary>
        /// Items other than a house need a house to be shown first, judged by the house image
        /// having a sprite. Highlights follow whether the pointer is inside _areaCheck.
        /// </summary>
        public void DragHandle(MathWorldDressData dressData, Vector2 vec)
        {
            if (dressData.Type != LandDressType.House && !IsHaveHouse()) return;

            bool active = RectTransformUtility.RectangleContainsScreenPoint(_areaCheck, vec);
            SetConstituency(dressData.Type, active);
        }

        /// <returns>
        /// is active
        /// previewId
        /// </returns>
        public (bool, string) DragUpHandle(MathWorldDressData dressData, Vector2 vec, bool isFromDressPanel)
        {
            // previewId is the id held by the target before this drop, read before PreviewDress
            // overwrites it. For roof and house it is read even when the drop misses.
            bool fitArea = false;
            string previewId = null;
            if (dressData.Type != LandDressType.House && !IsHaveHouse()) return (fitArea, null);

            string key = null;
            switch (dressData.Type)
            {
                case LandDressType.Roof:
                    fitArea = RectangleContainsScreenPoint(_roofConstituency, vec);
                    previewId = PreviewArchive.RoofId;
                    break;
                case LandDressType.House:
                    fitArea = RectangleContainsScreenPoint(_houseConstituency, vec);
                    previewId = PreviewArchive.HouseId;
                    break;
                case LandDressType.Decorate:
                    // Picks the nearest decoration zone under the point; only this case sets the
                    // key, and PreviewDress ignores the key for roof and house.
                    int index = GetClickDecorateIndex(vec);
                    if (index != -1)
                    {
                        fitArea = true;
                        key = (index + 1).ToString();
                        if(PreviewArchive.DecorateDic.ContainsKey(key.ToString()))
                        {
                            previewId = PreviewArchive.DecorateDic[key.ToString()];
                        }
                    }
                    break;
            }

            if (fitArea)
            {
                PreviewDress(dressData.Type, dressData.Id, key);
                OperateBtnActive(true);
            }
            else
            {
                // A missed drop of an item lifted from this panel puts it back in its old slot.
                // Clearing Item2 means it is restored only once. A miss from the list side changes
                // nothing.
                if (isFromDressPanel && !string.IsNullOrEmpty(_lastDrag.Item2))
                {
                    PreviewDress(_lastDrag.Item1, _lastDrag.Item2, _lastDrag.Item3);
                    _lastDrag.Item2 = null;
                }
            }

            // Highlights are turned off after every drop, hit or miss.
            SetConstituency(dressData.Type, false);

            return (fitArea, previewId);
        }

        /// <summary>
        /// Among zones containing the point, children included, returns the one whose transform
        /// position is closest. Ties go to the later index because of &lt;=, and -1 means no zone.
        /// </summary>
        int GetClickDecorateIndex(Vector2 vec)
        {
            float minDis = float.MaxValue;
            int index = -1;
            for (int i = 0; i < _decorateConstituency.Length; i++)
            {
                if(RectangleContainsScreenPoint(_decorateConstituency[i], vec))
                {
                    Vector2 worldPos = _decorateConstituency[i].transform.position;
                    float dis = Vector2.Distance(vec, worldPos);
                    if (dis <= minDis)
                    {
                        minDis = dis;
                        index = i;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// For decorations the key is the one-based slot string: key "2" uses _decorateImg[1]. An
        /// empty id removes the slot from DecorateDic and hides its image.
        /// </summary>
        void PreviewDress(LandDressType dressType, string dressId, string key)
        {
            Image img = null;
            switch (dressType)
            {
                case LandDressType.Roof:
                    PreviewArchive.RoofId = dressId;
                    img = _roofImg;
                    break;
                case LandDressType.House:
                    PreviewArchive.HouseId = dressId;
                    img = _houseImg;
                    break;
                case LandDressType.Decorate:
                    img = _decorateImg[Convert.ToInt32(key) - 1];
                    if (!string.IsNullOrEmpty(dressId))
                    {
                        // A filled slot becomes liftable by OnPointerDown.
                        if (!_canDragDecorateIndex.Contains(Convert.ToInt32(key) - 1))
                        {
                            _canDragDecorateIndex.Add(Convert.ToInt32(key) - 1);
                        }
                        PreviewArchive.DecorateDic[key] = dressId;
                    }
                    else
                    {
                        if(PreviewArchive.DecorateDic.ContainsKey(key))
                        {
                            PreviewArchive.DecorateDic.Remove(key);
                        }
                    }
                    break;
            }
            SetImage(img, dressType, dressId);
        }


        /// <summary>
        /// Recurses through all descendants, so a zone made of several child rects matches if any
        /// of them contains the point.
        /// </summary>
        bool RectangleContainsScreenPoint(RectTransform rect, Vector2 vec)
        {
            bool result = false;
            result = RectTransformUtility.RectangleContainsScreenPoint(rect, vec);

            if (!result)
            {
                foreach (Transform child in rect.transform)
                {
                    result = RectangleContainsScreenPoint(child.GetComponent<RectTransform>(), vec);

                    if (result) break;
                }
            }

            return result;
        }

        /// <summary>
        /// The finish animation plays only on success. Either way the view reloads from the saved
        /// archive and the liftable slots reset.
        /// </summary>
        public void DressResult(bool result)
        {
            OperateBtnActive(false);
            if (result)
            {
                _finishAnimat.SetTrigger("Finish");
            }
            UpdateView();
            _canDragDecorateIndex.Clear();
        }

        public bool IsHaveHouse()
        {
            return _houseImg.sprite != null;
        }

        public bool IsHaveWaitKeep()
        {
            return _okBtn.gameObject.activeSelf;
        }

        /// <summary>
        /// Scales the confirm button to 1.15 over 0.2s, then back to 1 over 0.2s.
        /// </summary>
        public void ShakeOkBtn()
        {
            _okBtn.transform.DOScale(new Vector3(1.15f, 1.15f, 1.15f), 0.2f).OnComplete(() =>
            {
                _okBtn.transform.DOScale(Vector3.one, 0.2f);
            });
        }

        /// <summary>
        /// Converts the mouse position through the UI camera. Only slots previewed since the last
        /// reset can be lifted, and only when they hold a non-empty id.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!_getHandelAble.Invoke()) return;

            int index = GetClickDecorateIndex(UIManager.Instance.UICamera().ScreenToWorldPoint(Input.mousePosition));
            if (index != -1 && _canDragDecorateIndex.Contains(index))
            {
                string key = (index + 1).ToString();
                if (PreviewArchive.DecorateDic.ContainsKey(key) && !string.IsNullOrEmpty(PreviewArchive.DecorateDic[key]))
                {
                    MathWorldDressData data = ProxyMathWorld.Instance.DressXmlData.GetDataById(LandDressType.Decorate, PreviewArchive.DecorateDic[key]);
                    string oldDressId = null;
                    LandArchive archive = ProxyMathWorld.Instance.GetLandArchive(_cityId, _landId);
                    if (archive != null )
                    {
                        if (archive.DecorateDic.ContainsKey(key))
                        {
                            oldDressId = archive.DecorateDic[key];
                        }
                    }
                    // Clears the slot in the preview and records it in _lastDrag so a missed drop
                    // can restore it. The slot is not liftable again until it is re-previewed.
                    PreviewDress(LandDressType.Decorate, null, key);
                    _lastDrag = (LandDressType.Decorate, data.Id, key);
                    _canDragDecorateIndex.Remove(index);
                    _onDressPanelDressDrag?.Invoke(data, oldDressId);
                }
            }
        }


    }
}
