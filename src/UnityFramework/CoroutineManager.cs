using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// Runs coroutines for the game's plain classes, and tells them of each frame, of the end of the game and of
    /// the application losing or getting focus and pausing.
    /// </summary>
    public class CoroutineManager : MonoSingleton<CoroutineManager>
    {
        public Callback onUpdate;
        public Callback onDestroy;
        public Callback<bool> onApplicationFocus;
        public Callback<bool> onApplicationPause;

        private void Update()
        {
            onUpdate?.Invoke();
        }

        private void OnDestroy()
        {
            onDestroy?.Invoke();
        }

        private void OnApplicationFocus(bool focus)
        {
            onApplicationFocus?.Invoke(focus);
        }

        private void OnApplicationPause(bool pause)
        {
            onApplicationPause?.Invoke(pause);
        }
    }
}
