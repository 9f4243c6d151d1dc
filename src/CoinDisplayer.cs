/*
 * Shows a coin count in a text field and animates coins flying from a start point to an end point,
 * raising the count as each lands. Init sets the count and adds or removes the MathCoinChanged
 * listener, with _isEventAdd ensuring it is added at most once and removed on destroy.
 * ShowCoinGetAnima computes the final count, starts a staggered coroutine that tweens each coin
 * image, and returns a fixed duration for callers to wait on.
 */
using UnityFramework;
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 数学币显示
/// </summary>
public class CoinDisplayer : MonoBehaviour
{
    [SerializeField]
    private Text _txtCount;

    [SerializeField]
    private Image[] _coins;

    [SerializeField]
    private GameObject _acquireAnima;

    [SerializeField]
    private Transform _endPos;

    [SerializeField]
    private AudioClip _audioGet;

    /// <summary>
    /// True while UpdateCoinCount is subscribed to MathCoinChanged.
    /// </summary>
    private bool _isEventAdd;

    /// <summary>
    /// Count currently shown; the animation steps it up as coins land.
    /// </summary>
    private int _currentCount;

    /// <summary>
    /// Final count the last landing coin sets exactly.
    /// </summary>
    private int _targetCount;

    private void OnDestroy()
    {
        if (_isEventAdd)
        {
            BroadcastManager.RemoveListener((ushort)CEvent.MathCoinChanged, UpdateCoinCount);
            _isEventAdd = false;
        }

        if (_audioGet != null)
        {
            // Releases the clip's loaded audio data when the displayer is destroyed.
            _audioGet.UnloadAudioData();
            _audioGet = null;
        }
    }

    private void UpdateCoinCount()
    {
        // Reads the total from user info, ignoring any animation in progress.
        SetCoinCount(ProxyPlayer.Instance.CurrentUserInfo.GameInfo.CoinTotal);
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="count">初始显示数量</param>
    /// <param name="followPlayerData">是否跟随用户数据变化</param>
    public void Init(int count, bool followPlayerData)
    {
        SetCoinCount(count);

        if (followPlayerData)
        {
            if (!_isEventAdd)
            {
                BroadcastManager.AddListener((ushort)CEvent.MathCoinChanged, UpdateCoinCount);
                _isEventAdd = true;
            }
        }
        else
        {
            if (_isEventAdd)
            {
                BroadcastManager.RemoveListener((ushort)CEvent.MathCoinChanged, UpdateCoinCount);
                _isEventAdd = false;
            }
        }
    }
    /// <summary>
    /// 显示数量
    /// </summary>
    /// <param name="count">数量</param>
    public void SetCoinCount(int count)
    {
        // Without the text field the count is logged and _currentCount stays unchanged.
        if (_txtCount == null)
        {
            Debug.LogError("CoinDisplayer SetCoinCount error, _isEventAdd=" + _isEventAdd);
            return;
        }
        _currentCount = count;
        _txtCount.text = count.ToString();
    }

    /// <summary>
    /// 显示金币获取
    /// </summary>
    /// <param name="startPos">起点</param>
    /// <param name="addCount">添加数量</param>
    /// <returns>动画返回时间(秒)</returns>
    public float ShowCoinGetAnima(Vector3 startPos, int addCount)
    {
        // Based on the shown count, not on user data.
        _targetCount = _currentCount + addCount;
        StartCoroutine(IE_CoinGetAnima(startPos, addCount));
        // Fixed value that matches five coins: the last starts after 4 x 0.1 s and flies 0.8 s,
        // landing at 1.2 s.
        return 1.2f;
    }

    private IEnumerator IE_CoinGetAnima(Vector3 startPos, int addCount)
    {
        // Integer share per coin, e.g. 23 coins over 5 images gives 4; the first four landings add
        // 4 each (16) and the last sets the target, absorbing the remainder 7.
        int cnt = addCount / _coins.Length;

        for (int i = 0; i < _coins.Length; i++)
        {
            // Copies used by the completion closure, so each callback sees its own coin and index.
            int index = i;
            GameObject coin = _coins[i].gameObject;
            _coins[i].transform.position = startPos;
            _coins[i].gameObject.SetActive(true);

            _coins[i].transform.DOMove(_endPos.position, 0.8f).SetEase(Ease.InOutQuad).OnComplete(() =>
            {
                // Toggling off then on restarts the acquire effect on every landing.
                _acquireAnima.SetActive(false);
                _acquireAnima.SetActive(true);
                coin.SetActive(false);
                if (index == _coins.Length - 1)
                {
                    SetCoinCount(_targetCount);
                }
                else
                {
                    _currentCount += cnt;
                    SetCoinCount(_currentCount);
                }
                AudioManager.Instance.PlaySound(_audioGet);
            });
            
            // Staggers the coins 0.1 s apart.
            yield return new WaitForSeconds(0.1f);
        }
    }
}
