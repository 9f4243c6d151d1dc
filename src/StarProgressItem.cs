/*
 * Holds references to one slot's RectTransform and its star and dot objects, which StarProgress
 * sets in its inspector fields and shows or hides to mark progress.
 */
using UnityEngine;

public class StarProgressItem : MonoBehaviour
{
    public RectTransform RectTransform;
    public GameObject Star;
    public GameObject Dot;
}
