/*
 * Snaps a horizontal ScrollRect to evenly spaced pages. SetPageARR fills _pageArr with the
 * normalized stop positions, and the drag handlers record the pointer x at the start and end of
 * each drag. When a drag ends, the nearest page is picked, moved one page in the swipe direction
 * if it is still the current page, and stored as _targetPos. Update eases the scroll position
 * toward _targetPos while no drag is active and the mouse button is up. The page-change callback
 * gets the new index after each drag end or focus recovery.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollActivityModul : MonoBehaviour,IDragHandler,IEventSystemHandler,IBeginDragHandler,IEndDragHandler
{
	public Scrollbar ScrollBar;
	public ScrollRect _scrollRect;
	private bool _isDrag ;
	private int currentIndex;

	public List<float> _pageArr = new List<float>();

	private float _targetPos = 1;
	private float mouseBeginX;
	private float mouseEndX;

	private Callback<int> touchEndCallback;

	private void Start()
	{
		Init();
	}

	public void Init()
	{
		if (_pageArr.Count > 0)
		{
			_targetPos = _pageArr[0];
			_scrollRect.horizontalNormalizedPosition = 0;
			currentIndex = 0;
		}
		else
		{
			Debug.LogError("List is not Init...");
		}
		mouseBeginX = 0f;
		mouseEndX = 0f;
	}
	
	public void SetPageARR(float count,Callback<int> callback)
	{
		touchEndCallback = callback;
		_pageArr.Clear();
		// Pages are spaced 1/(count-1) apart, so 4 pages give 0, 0.333, 0.667 and 1. The last
		// entry is then forced to exactly 1 so rounding cannot leave the final page short of the
		// end.
		float temp = 1.0f / (count - 1);
		for (int i = 0; i < count; i++)
		{
			_pageArr.Add(temp * i);
		}

		_pageArr[_pageArr.Count-1] = 1;

		_targetPos = _pageArr[0];
		Init();
	}

	private void OnEndDrag()
    {
        float curPos = _scrollRect.horizontalNormalizedPosition;
		float dis = 1;
		int _index = 0;
		// Finds the page nearest the release point. The starting distance of 1 is the widest gap
		// possible in the 0..1 range.
		for (int i = 0; i < _pageArr.Count; i++)
		{
			float temp = Mathf.Abs(curPos - _pageArr[i]);
			if (temp < dis)
			{
				dis = temp;
				_index = i;
			}
		}

		// A short swipe that stays nearest the current page still turns the page. For example,
		// with 4 pages, current page 0 and a release at 0.1 after moving left (begin x greater
		// than end x), the index becomes 1. Clamp keeps the first and last pages from going past
		// the ends.
		if (currentIndex == _index)
		{
			if (mouseBeginX > mouseEndX)
			{
				_index = Mathf.Clamp(_index + 1,0, _pageArr.Count -1);
			}

			if (mouseBeginX < mouseEndX)
			{
				_index = Mathf.Clamp(_index - 1, 0,_pageArr.Count - 1);
			}
		}

		currentIndex = _index;
		_targetPos = _pageArr[currentIndex];
		
		mouseEndX = 0f;
		mouseBeginX = 0f;
		_isDrag = false;

		if (touchEndCallback != null)
			touchEndCallback(currentIndex);
    }

	//失去焦点处理
	void OnApplicationFocusHandle()
	{
		float curPos = _scrollRect.horizontalNormalizedPosition;
		float dis = 1f;
		int _index = 0;
		for (int i = 0; i < _pageArr.Count; i++)
		{
			float temp = Mathf.Abs(curPos - _pageArr[i]);
			if (temp < dis)
			{
				dis = temp;
				_index = i;
			}
		}
		
		currentIndex = _index;
		StopIn(currentIndex);
		
		mouseEndX = 0f;
		mouseBeginX = 0f;
		_isDrag = false;
		
		if (touchEndCallback != null)
			touchEndCallback(currentIndex);
	}

	void Update()
	{
		// Each frame moves 10% of the remaining distance, which gives an ease-out glide. Holding
		// mouse button 0 pauses it, even outside a drag.
		if (!_isDrag && !Input.GetMouseButton(0))
		{
			float posx = Mathf.Lerp(_scrollRect.horizontalNormalizedPosition, _targetPos, .1f);
			_scrollRect.horizontalNormalizedPosition = posx;
		}
	}

	/// <summary>
	/// If focus changes while a drag is in progress, the view snaps straight to the nearest page
	/// with no swipe nudge and reports that page.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		if(_isDrag)
			OnApplicationFocusHandle();
	}

	/// <summary>
	/// Sets only the target, so Update glides there. StopIn, by contrast, jumps at once.
	/// </summary>
	public void GoTo(int index)
	{
		_isDrag = false;
		_targetPos = _pageArr[index];
		currentIndex = index;
	}
	
	public void StopIn(int index)
	{
		_isDrag = false;
		float vaule = _pageArr[index];
		_targetPos = _pageArr[index];
		_scrollRect.horizontalNormalizedPosition = vaule;
		currentIndex = index;
	}

	public void OnDrag(PointerEventData eventData)
	{
		_isDrag = true;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		_isDrag = true;
		mouseBeginX = Input.mousePosition.x;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		mouseEndX = Input.mousePosition.x;
		OnEndDrag();
	}
}
