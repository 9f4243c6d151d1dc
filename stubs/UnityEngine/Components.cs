// Stand-in for the Unity engine (UnityEngine): the built-in components the code uses — Camera, Canvas,
// CanvasGroup, Animator, SpriteRenderer, AudioSource, Collider2D — as plain state. Screen and world
// coordinates are the same: nothing is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        }

        public void Render()
        {
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public struct AnimatorStateInfo
    {
        public float length
        {
            get { return 1f; }
        }
    }

    public class Animator : Behaviour
    {
        public void Play(int stateNameHash)
        {
        }

        public void SetBool(string name, bool value)
        {
        }

        public void SetTrigger(string name)
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
    }

    public class Collider2D : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            public float duration
            {
                get { return 1f; }
            }

            public float startDelayMultiplier
            {
                get { return 0f; }
            }
        }

        public MainModule main
        {
            get { return new MainModule(); }
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return rect.rect.Contains(rect.InverseTransformPoint(screenPoint));
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    /// <summary>Immediate-mode GUI: nothing is drawn; a button is pressed when the pointer is released over its
    /// rectangle (GUI coordinates: from the top left of the screen).</summary>
    public static class GUI
    {
        public static bool Button(Rect position, string text)
        {
            return Input.GetMouseButtonUp(0) && position.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
        }
    }
}
