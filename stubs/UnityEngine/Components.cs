// Stand-in for the Unity engine (UnityEngine): the built-in components the code uses — Camera, Canvas,
// CanvasGroup, Animator, SpriteRenderer, AudioSource — as plain state, and Collider2D, whose overlaps raise the
// trigger messages. Screen and world coordinates are the same: nothing is rendered.
using System.Collections.Generic;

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

    /// <summary>
    /// A 2D trigger collider whose shape is its object's RectTransform rectangle (in world space). Once a frame,
    /// after FixedUpdate, every pair of enabled colliders on active objects that overlap gets OnTriggerEnter2D the
    /// first frame, OnTriggerStay2D the frames after and OnTriggerExit2D when they no longer overlap (or one is
    /// disabled), sent to the behaviours of both objects with the other collider.
    /// </summary>
    public class Collider2D : Behaviour
    {
        private static readonly List<Collider2D> s_All = new List<Collider2D>();
        private static List<KeyValuePair<Collider2D, Collider2D>> s_Touching =
            new List<KeyValuePair<Collider2D, Collider2D>>();

        public Collider2D()
        {
            s_All.Add(this);
        }

        private bool Live
        {
            get { return m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; }
        }

        private Rect WorldRect()
        {
            RectTransform rt = (RectTransform)transform;
            Vector3 p = rt.position, s = rt.lossyScale;
            Rect r = rt.rect;
            return new Rect(p.x + r.x * s.x, p.y + r.y * s.y, r.width * s.x, r.height * s.y);
        }

        internal static void Step()
        {
            s_All.RemoveAll(c => c.m_Destroyed || c.m_GameObject == null || c.m_GameObject.m_Destroyed);
            List<Collider2D> live = s_All.FindAll(c => c.Live);
            var now = new List<KeyValuePair<Collider2D, Collider2D>>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Rect a = live[i].WorldRect(), b = live[j].WorldRect();
                    bool overlap = a.xMin < b.xMax && b.xMin < a.xMax && a.yMin < b.yMax && b.yMin < a.yMax;
                    if (overlap && live[i].m_GameObject != live[j].m_GameObject)
                    {
                        now.Add(new KeyValuePair<Collider2D, Collider2D>(live[i], live[j]));
                    }
                }
            }
            foreach (KeyValuePair<Collider2D, Collider2D> pair in s_Touching)
            {
                if (!now.Contains(pair))
                {
                    Send(pair, "OnTriggerExit2D");
                }
            }
            foreach (KeyValuePair<Collider2D, Collider2D> pair in now)
            {
                Send(pair, s_Touching.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            }
            s_Touching = now;
        }

        private static void Send(KeyValuePair<Collider2D, Collider2D> pair, string message)
        {
            if (!pair.Key.m_GameObject.m_Destroyed)
            {
                pair.Key.m_GameObject.SendMessage(message, pair.Value);
            }
            if (!pair.Value.m_GameObject.m_Destroyed)
            {
                pair.Value.m_GameObject.SendMessage(message, pair.Key);
            }
        }

        internal static void Reset()
        {
            s_All.Clear();
            s_Touching.Clear();
        }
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
