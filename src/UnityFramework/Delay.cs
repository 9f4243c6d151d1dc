using System.Collections;
using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// Runs a callback later, as a coroutine of the given behaviour (so it is dropped when the behaviour is
    /// disabled or destroyed first).
    /// </summary>
    public static class Delay
    {
        /// <summary>Calls back after the given seconds: of real time when ignoreTimeScale, else of game time (Time.timeScale).</summary>
        public static void DelayInvoke(MonoBehaviour owner, Callback callback, float seconds, bool ignoreTimeScale = false)
        {
            owner.StartCoroutine(Invoke(ignoreTimeScale ? (object)new WaitForSecondsRealtime(seconds) : new WaitForSeconds(seconds), callback));
        }

        /// <summary>Calls back at the end of the current frame.</summary>
        public static void DelayEndOfFrame(MonoBehaviour owner, Callback callback)
        {
            owner.StartCoroutine(Invoke(new WaitForEndOfFrame(), callback));
        }

        private static IEnumerator Invoke(object wait, Callback callback)
        {
            yield return wait;
            callback?.Invoke();
        }
    }
}
