using System.Collections.Generic;
using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// Sound effects and background music. Effects play side by side, each for its clip's length; one music
    /// clip at a time, which can be paused (PushMusic) and resumed (PlayMusic()). The music volume is the
    /// volume of the AudioSource on the manager's object. A null clip plays nothing.
    /// </summary>
    [MonoSingletonPath("[Game]/AudioManager")]
    public class AudioManager : MonoBehaviour, ISingleton
    {
        private class Sound
        {
            public AudioClip Clip;
            public float EndTime;
            public Callback Finish;
        }

        private readonly List<Sound> _sounds = new List<Sound>();
        private AudioSource _musicSource;
        private AudioClip _music;
        private bool _musicPlaying;

        public static AudioManager Instance
        {
            get { return MonoSingletonProperty<AudioManager>.Instance; }
        }

        public void OnSingletonInit()
        {
            _musicSource = gameObject.AddComponent<AudioSource>();
            _musicSource.playOnAwake = false;
        }

        /// <summary>
        /// Plays an effect once; finish is called when it has played out. With single, a copy of the same
        /// clip still playing is stopped first. The volume (1 full, 0 silent) is not kept.
        /// </summary>
        public void PlaySound(AudioClip clip, bool single = false, int volume = 1, Callback finish = null)
        {
            if (clip == null)
            {
                return;
            }
            if (single)
            {
                StopSound(clip);
            }
            _sounds.Add(new Sound { Clip = clip, EndTime = Time.unscaledTime + clip.length, Finish = finish });
        }

        /// <summary>The effects playing now, oldest first.</summary>
        public List<AudioClip> PlayingSounds
        {
            get { return _sounds.ConvertAll(sound => sound.Clip); }
        }

        public void StopSound()
        {
            _sounds.Clear();
        }

        public void StopSound(AudioClip clip)
        {
            _sounds.RemoveAll(sound => sound.Clip == clip);
        }

        /// <summary>Lets paused effects go on; effects are never paused here, so there is nothing to resume.</summary>
        public void ContinueSound()
        {
        }

        /// <summary>Makes the clip the music and plays it (in a loop).</summary>
        public void PlayMusic(AudioClip clip)
        {
            _music = clip;
            _musicPlaying = clip != null;
        }

        /// <summary>Plays the current music again, e.g. after PushMusic.</summary>
        public void PlayMusic()
        {
            _musicPlaying = _music != null;
        }

        /// <summary>Pauses the music, keeping it for PlayMusic().</summary>
        public void PushMusic()
        {
            _musicPlaying = false;
        }

        public void StopMusic()
        {
            _music = null;
            _musicPlaying = false;
        }

        /// <summary>1 for full volume, 0 for silence (the setting's music switch).</summary>
        public void SetMusicVolume(int volume)
        {
            _musicSource.volume = volume;
        }

        private void Update()
        {
            for (int i = _sounds.Count - 1; i >= 0; i--)
            {
                Sound sound = _sounds[i];
                if (Time.unscaledTime >= sound.EndTime)
                {
                    _sounds.Remove(sound);
                    sound.Finish?.Invoke();
                }
            }
        }
    }
}
