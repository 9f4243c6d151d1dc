/*
 * Fades in a full-screen cover, then swaps it for a looping loading animation.
 */
using System.Collections;
using UnityEngine;
using UnityFramework;

/// <summary>
/// 通用loading界面，弹出时会黑屏遮挡_canvasGroup表示动画透明度
/// </summary>
public class UILoadingSimple : UIBase
{
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private GameObject _imgAll;
    [SerializeField] private GameObject _anima;
    public override void OnBackPressed()
    {

    }

    protected override IEnumerator AppearAnimation()
    {
        if (_canvasGroup != null)
        {
            _canvasGroup.alpha = 0;
            _anima.SetActive(false);
            _imgAll.SetActive(true);
            // Alpha rises by 0.02 every 0.05 real seconds, about 50 steps or roughly 2.5 seconds,
            // unaffected by time scale.
            while (_canvasGroup.alpha < 1)
            {
                _canvasGroup.alpha += 0.02f;
                yield return new WaitForSecondsRealtime(0.05f);
            }
            _anima.SetActive(true);
            _imgAll.SetActive(false);
        }
        // Clears the inherited animation handle once the fade has finished.
        _apperaAnima = null;
    }
}
