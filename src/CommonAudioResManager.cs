/*
 * Loads AudioClips from Resources on demand, caches them by path and hands them to AudioManager as
 * sound effects or music. PlayAudio and PlayMusic load a path only on its first use, and the
 * preload methods fill the cache ahead of time. The release methods unload clip data and drop
 * cache entries, so the next play loads the clip again. All callers share one lazily created
 * instance and its dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityFramework;

public class CommonAudioResManager
{
    private static CommonAudioResManager _instance;
    public static CommonAudioResManager Instance
    {
        get
        {
            if (_instance == null) {
                _instance = new CommonAudioResManager();
            }

            return _instance;
        }
    }

    // 通用音频资源容器
    private Dictionary<string, AudioClip> _audioResDic;

    private CommonAudioResManager() {
        _audioResDic = new Dictionary<string, AudioClip>();
    }

    /**
    * 播放特定资源音频（一般音效）
    * @return 音频长度
    **/
    public float PlayAudio(string resPath) {
        // Returns the clip length in seconds on success and -1 when the path yields no clip, so a
        // caller should wait on the result only when it is non-negative.
        float audioTime = -1;
        if (!_audioResDic.ContainsKey(resPath))
        {
            LoadRes(resPath);
        }

        if (_audioResDic.ContainsKey(resPath) && _audioResDic[resPath] != null)
        {
            AudioClip audioClip = _audioResDic[resPath];
            AudioManager.Instance.PlaySound(audioClip, true);
            audioTime = audioClip.length;
        }
        else
        {
            XMDebug.LogError(resPath, "路径音频加载失败。");
            audioTime = -1;
        }

        return audioTime;
    }

    /// <summary>
    /// 播放特定资源音乐
    /// </summary>
    public void PlayMusic(string resPath) {
        if (!_audioResDic.ContainsKey(resPath)) {
            LoadRes(resPath);
        }

        if (_audioResDic.ContainsKey(resPath) && _audioResDic[resPath] != null)
        {
            AudioClip audioClip = _audioResDic[resPath];
            AudioManager.Instance.PlayMusic(audioClip);
        }
        else
        {
            XMDebug.LogError(resPath, "路径音频加载失败。");
        }
    }
    public void PreLoadRes(string resPath)
    {
        LoadRes(resPath);
    }

    public void PreLoadRes(string[] resPath)
    {
        for (int i = 0; i < resPath.Length; ++i)
        {
            LoadRes(resPath[i]);
        }
    }

    /**
    * 释放特定资源
    **/
    public void ReleaseRes(string resPath)
    {
        if (_audioResDic.ContainsKey(resPath)) {
            AudioClip clip = _audioResDic[resPath];
            if (clip != null)
            {
                clip.UnloadAudioData();
            }

            // Removing the key lets the next PlayAudio, PlayMusic or PreLoadRes call load the clip
            // again.
            _audioResDic.Remove(resPath);
        }
    }

    public void ReleaseAllRes()
    {
        foreach (var item in _audioResDic.Values)
        {
            if (item != null)
            {
                item.UnloadAudioData();
            }
        }
        _audioResDic.Clear();
    }

    private void LoadRes(string path)
    {
        if (!_audioResDic.ContainsKey(path))
        {
            AudioClip clip = Resources.Load<AudioClip>(path);
            // A path that Resources.Load cannot find is stored with a null value, so later plays
            // skip loading and go straight to the error branch until ReleaseRes removes the entry.
            _audioResDic.Add(path, clip);
        }
    }
}
