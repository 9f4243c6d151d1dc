using System.Collections;
using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// Base of the game's screens, made, opened and closed by UIManager: OnCreate when it is made (loaded);
    /// OnVisible, GetIntentHandle (which may read what OnVisible built) and OnResume each time it is opened;
    /// OnPause and OnResume when another screen covers and uncovers it; OnStop, then its disappear animation, then
    /// OnDestroy when closed. Input is let through (_handelAble) from the moment it is opened (a screen may act on
    /// its first page in GetIntentHandle); a screen locks it itself while it loads its content.
    /// </summary>
    public class UIBase : MonoBehaviour
    {
        protected bool _handelAble;
        protected Coroutine _apperaAnima;

        public EUITYPE UIType { get; internal set; }

        public virtual void OnCreate()
        {
        }

        public virtual void OnVisible()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
        }

        protected virtual void GetIntentHandle(UIIntent intent)
        {
        }

        protected virtual IEnumerator AppearAnimation()
        {
            yield break;
        }

        public virtual void DisappearAnimation(Callback finish)
        {
            finish?.Invoke();
        }

        internal void Open(UIIntent intent)
        {
            _handelAble = true;
            OnVisible();
            GetIntentHandle(intent);
            OnResume();
            _apperaAnima = StartCoroutine(Appear());
        }

        private IEnumerator Appear()
        {
            yield return AppearAnimation();
            _apperaAnima = null;
        }
    }
}
