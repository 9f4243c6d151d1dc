/*
 * Shows one dot per page from a growing pool of Image copies and marks the current page with the
 * selected sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PageDot : MonoBehaviour
{
    [SerializeField] private Image _pageDotPrefab;
    [SerializeField] private Sprite _imgNormal;
    [SerializeField] private Sprite _imgSelected;
    private List<Image> _dots;
    private int _currentIndex;
    public void Init(int pageCnt)
    {
        //准备数据&显示UI
        if (_dots == null)
        {
            _dots = new List<Image>();
            // The referenced Image itself becomes dot 0 and, unlike the copies, is never
            // reparented.
            _dots.Add(_pageDotPrefab);
        }
        int needCnt = pageCnt - _dots.Count;
        for (int i = 0; i < needCnt; i++)
        {
            var dot = Instantiate(_pageDotPrefab);
            dot.transform.SetParent(transform, false);
            _dots.Add(dot);
        }
        for (int i = 0; i < _dots.Count; i++)
        {
            _dots[i].sprite = _imgNormal;
            // All dots reset to normal and only the first pageCnt are shown, so 0 pages hides them
            // all.
            _dots[i].gameObject.SetActive(i < pageCnt);
        }
    }

    public void GoToPage(int index)
    {
        if(_dots != null && index < _dots.Count)
        {
            _dots[_currentIndex].sprite = _imgNormal;
            _currentIndex = index;
            _dots[_currentIndex].sprite = _imgSelected;
        }
    }
}
