/*
 * Shows one dress item as a scroller cell with its picture, its owned count or coin price, and new
 * or unavailable tags, and reports a horizontal swipe on it with the cell's DataIndex. SetData
 * stores the item and its flags, then UpdateView picks which indicator to show from the count. A
 * pointer press starts a coroutine that follows the first touch or the mouse until the gesture is
 * decided or released.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MathWorld
{
    public class DIYDressItem : YScrollerCellView, IPointerDownHandler
    {
        [SerializeField] private Image _dressImg;
        [SerializeField] private GameObject _coinIcon;
        [SerializeField] private Text _coinTxt;
        [SerializeField] private GameObject _countIcon;
        [SerializeField] private Text _countTxt;
        [SerializeField] private GameObject _newTag;
        [SerializeField] private GameObject _disableTag;

        private System.Action<int> _onClickCallback;
        /// <summary>
        /// Reward dresses never show a count or a price; when none are owned they show the disable
        /// tag, which also blocks presses.
        /// </summary>
        private bool _isRewardDress;

        public MathWorldDressData DressData { get; private set; }
        public bool IsNewDress { get; private set; }

        public void SetData(MathWorldDressData dressData, int count, System.Action<int> onClick, bool isNewDress, bool isRewardDress)
        {
            DressData = dressData;
            _onClickCallback = onClick;
            IsNewDress = isNewDress;
            _isRewardDress = isRewardDress;
            UpdateView(count);
        }

        public void UpdateView(int count)
        {
            // Every indicator is reset first, so nothing left over from a previous SetData stays
            // visible.
            _dressImg.sprite = ProxyMathWorld.Instance.GetDressSprite(DressData.Type, DressData.Id);

            _countIcon.gameObject.SetActive(false);
            _countTxt.text = null;
            _coinIcon.gameObject.SetActive(false);
            _coinTxt.text = null;
            _disableTag.gameObject.SetActive(false);
            _newTag.gameObject.SetActive(IsNewDress);

            // Four cases: a count above 0 on a normal dress shows the count; above 0 on a reward
            // dress shows nothing extra; 0 or less on a reward dress shows the disable tag; 0 or
            // less on a normal dress shows the price from DressData.Coin.
            if (count > 0)
            {
                if (!_isRewardDress)
                {
                    _countTxt.text = count.ToString();
                    _countIcon.gameObject.SetActive(true);
                }
            }
            else
            {
                if (_isRewardDress)
                {
                    _disableTag.gameObject.SetActive(true);
                }
                else
                {
                    _coinTxt.text = DressData.Coin.ToString();
                    _coinIcon.gameObject.SetActive(true);
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // A cell that shows the disable tag ignores presses.
            if (!_disableTag.gameObject.activeSelf)
            {
                StartCoroutine(IOnDressClick());
            }
        }

        private System.Collections.IEnumerator IOnDressClick()
        {
            Vector2 currentPos = Vector2.zero;

            if (Input.touchCount > 0)
            {
                currentPos = Input.GetTouch(0).position;
            }
            else
                currentPos = Input.mousePosition;

            // Distance in pixels the pointer must travel along its main axis before the gesture is
            // decided.
            float dragDistance = 30f;

            Vector2 currentPos2 = Vector2.zero;
            while (true)
            {
                // The loop ends once no touch remains and the mouse button is released.
                if (Input.touchCount == 0 && !Input.GetMouseButton(0))
                    yield break;

                if (Input.touchCount > 0)
                {
                    currentPos2 = Input.GetTouch(0).position;
                }
                else
                    currentPos2 = Input.mousePosition;

                // Example: from (100,100) to (140,110) gives 40 on x and 10 on y, so the callback
                // fires; moving to (110,140) lets the vertical move win and ends silently; moves
                // of 30 or less, or equal moves on both axes, keep waiting.
                float deltaDistance = Mathf.Abs(currentPos.y - currentPos2.y);
                float deltaDistanceX = Mathf.Abs(currentPos.x - currentPos2.x);

                if (deltaDistanceX > deltaDistance && deltaDistanceX > dragDistance)
                {
                    if (_onClickCallback != null)
                    {
                        _onClickCallback(DataIndex);
                    }
                    yield break;
                }
                else if (deltaDistance > deltaDistanceX && deltaDistance > dragDistance)
                {
                    yield break;
                }

                // Waits one frame before sampling the pointer again.
                yield return 0;
            }
        }
    }
}
