/*
 * Places the children on PosList slots and rotates them one slot on each D key or "Next" menu
 * command. Each child tweens to the position and scale of its new slot over one second.
 */
using DG.Tweening;
using UnityEngine;

public class UIRotate : MonoBehaviour
{
    private int r = 300;

    int halfSize;
    GameObject[] gameObjects;
    public Transform[] PosList;
    int angle;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.D))
        {
            this.OnNext();
        }
    }

    void Start()
    {
        int childCount = transform.childCount;
        // Needs at least one child, because angle divides by the count. PosList must have an entry
        // for each child.
        halfSize = (childCount - 1) / 2;

        angle = 360 / childCount;

        gameObjects = new GameObject[childCount];

        for (int i = 0; i < childCount; i++)
        {
            gameObjects[i] = transform.GetChild(i).gameObject;

            SetPosition(i);

            SetDeepin(i);
        }


    }

    private void SetPosition(int index)
    {
        gameObjects[index].transform.DOMove(PosList[index].position,1);
        gameObjects[index].transform.DOScale(PosList[index].localScale, 1);
    }


    private void SetDeepin(int index)
    {
    }

    [ContextMenu("Next")]
    public void OnNext()
    {
        int length = gameObjects.Length;

        // Swapping each element with the last shifts the array right by one: [A,B,C] becomes
        // [C,A,B], so the last object moves to the first slot.
        for (int i = 0; i < length; i++)
        {
            var obj = gameObjects[i];
            gameObjects[i] = gameObjects[length - 1];
            gameObjects[length - 1] = obj;
        }
        for (int i = 0; i < length; i++)
        {
            SetPosition(i);
            SetDeepin(i);
        }
    }
}
