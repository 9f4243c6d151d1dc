/*
 * Loops a hand hint from a start to an end position: each cycle shows sprite 0, switches to sprite
 * 1 after 0.1 s, waits 0.2 s, then tweens linearly with SetSpeedBased, so moveSpeed is world units
 * per second rather than a duration. On arrival it restores sprite 0 and starts the next cycle
 * after delayTime. HandleSprites needs at least two entries, and child 0 must hold an Image.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GuideDrag: MonoBehaviour
{
    public Sprite[] HandleSprites;
    
    private Image _handle;
    private Vector3 _startPos;
    private Vector3 _endPos;
    private float _moveSpeed;
    private float _delayTime;

    public void OpenGuide(Vector3 startPos, Vector3 endPos, float moveSpeed = 7, float delayTime = 0.7f)
    {
        _startPos = startPos;
        _endPos = endPos;
        _moveSpeed = moveSpeed;
        _delayTime = delayTime;

        _handle = transform.GetChild(0).GetComponent<Image>();
        _handle.sprite = HandleSprites[0];
        transform.position = startPos;
        gameObject.SetActive(true);
        // Started by name so that CloseGuide can stop it with StopCoroutine(string).
        StartCoroutine("StartGuide", true);
    }

    private IEnumerator StartGuide(bool isFirst = true)
    {
        if (!isFirst)
        {
            yield return new WaitForSeconds(_delayTime);
        }

        transform.position = _startPos;
        _handle.sprite = HandleSprites[0];
        yield return new WaitForSeconds(0.1f);
        _handle.sprite = HandleSprites[1];
        yield return new WaitForSeconds(0.2f);
        transform.DOMove(_endPos, _moveSpeed).SetSpeedBased().SetEase(Ease.Linear).OnComplete(() =>
        {
            _handle.sprite = HandleSprites[0];
            StartCoroutine("StartGuide", false);
        });
    }

    public void CloseGuide()
    {
        StopCoroutine("StartGuide");
        transform.DOKill();
        gameObject.SetActive(false);
    }
}
