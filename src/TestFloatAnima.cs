/*
 * Bobs the object forever between its start local Y and value, two seconds each way at linear
 * speed.
 */
using UnityEngine;
using DG.Tweening;

public class TestFloatAnima : MonoBehaviour
{
    public float value = - 8;
    void Start()
    {
        transform.DOLocalMoveY(value, 2f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
    }

    void Update()
    {

    }
}
