/*
 * Logs each lifecycle callback by name, so the console shows the order in which Unity calls
 * OnEnable, Start, OnDisable and OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 生命周期测试脚本
/// </summary>
public class Test1 : MonoBehaviour
{
    private void Start()
    {
        Debug.Log("Start");
    }

    private void OnEnable()
    {
        Debug.Log("OnEnable");
    }

    private void OnDisable()
    {
        Debug.Log("OnDisable");
    }

    private void OnDestroy()
    {
        Debug.Log("OnDestroy");
    }


}
