/*
 * Context-menu command that logs a fixed pipe-separated string after CmdRequestData encrypts and
 * encodes it.
 */
using UnityEngine;

/// <summary>
/// Test编辑器工具脚本
/// </summary>
public class TestEditorTools : MonoBehaviour
{
    [ContextMenu("PrintPauth")]
    void PrintPauth()
    {
        Debug.LogError(CmdRequestData.AESEncryptAndEncode("USER_ID|DEVICE_ID|mobile|new_user|TIMESTAMP|SIGNATURE"));
    }
}
