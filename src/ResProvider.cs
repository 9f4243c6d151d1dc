/*
 * Holds inspector-assigned or runtime-set name-to-asset tables for sprites and audio clips, looks
 * assets up by name, and releases them when the component is destroyed.
 */
using UnityEngine;

/// <summary>
/// 资源提供类
/// </summary>
public class ResProvider : MonoBehaviour
{
    [SerializeField] private SpriteRes[] _spriteList;
    [SerializeField] private AudioClipRes[] _audioList;

    public Sprite GetSprite(string name)
    {
        // Linear search with exact, case-sensitive string comparison; the first entry with a
        // matching name wins, and a miss returns null without logging.
        for (int i = 0; i < _spriteList.Length; i++)
        {
            if (_spriteList[i].ResName.Equals(name))
            {
                return _spriteList[i].Res;
            }
        }

        return null;
    }

    public AudioClip GetAudioClip(string name)
    {
        for (int i = 0; i < _audioList.Length; i++)
        {
            if (_audioList[i].ResName.Equals(name))
            {
                return _audioList[i].Res;
            }
        }

        Debug.LogError("不存在音频资源：" + name);
        return null;
    }

    private void OnDestroy()
    {
        // Sprites are unloaded through Resources.UnloadAsset, while audio only has its loaded
        // sample data released; after that, both arrays are dropped.
        for (int i = 0; i < _spriteList.Length; i++)
        {
            if (_spriteList[i] != null)
            {
                Resources.UnloadAsset(_spriteList[i].Res);
            }
        }

        _spriteList = null;
        for (int i = 0; i < _audioList.Length; i++)
        {
            if (_audioList[i] != null)
            {
                _audioList[i].Res.UnloadAudioData();
            }
        }

        _audioList = null;
    }

    public void SetSpriteResList(SpriteRes[] resList)
    {
        _spriteList = resList;
    }

    public void SetAudioResList(AudioClipRes[] resList)
    {
        _audioList = resList;
    }

    /// <summary>
    /// Returns the live array, so changes to its entries affect later lookups.
    /// </summary>
    public SpriteRes[] GetAllSprite()
    {
        return _spriteList;
    }
}

[System.Serializable]
public class SpriteRes
{
    public string ResName;
    public Sprite Res;
}

[System.Serializable]
public class AudioClipRes
{
    public string ResName;
    public AudioClip Res;
}
