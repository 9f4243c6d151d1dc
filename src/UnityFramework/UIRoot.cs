using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// The root of the screens (a canvas scaled to the design size), which passes the Android back key to the top
    /// screen.
    /// </summary>
    public class UIRoot : MonoBehaviour
    {
        /// <summary>The canvas size the screens are laid out in.</summary>
        public static Vector2 UIRootSize
        {
            get { return new Vector2(1920, 1080); }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                UIManager.Instance.OnBackPressed();
            }
        }
    }
}
