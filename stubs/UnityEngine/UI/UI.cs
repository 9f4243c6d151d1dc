// Stand-in for the Unity engine (UnityEngine.UI): the UI components as plain state and their UnityEvents;
// nothing is drawn or laid out. Setting a Toggle, InputField, Scrollbar or ScrollRect value raises its
// onValueChanged as the user's change would; a Toggle in a group turns the others of the group off; a drag on a
// ScrollRect moves its content along its scrolling axes.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        public void Clear()
        {
        }
    }

    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public virtual bool raycastTarget { get; set; } = true;
        protected bool useLegacyMeshGeneration { get; set; } = true;

        public virtual Texture mainTexture
        {
            get { return null; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public virtual void SetNativeSize()
        {
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }

        public override Texture mainTexture
        {
            get { return sprite == null ? null : sprite.texture; }
        }

        public override void SetNativeSize()
        {
            if (sprite != null)
            {
                rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public override Texture mainTexture
        {
            get { return texture; }
        }
    }

    public class Text : MaskableGraphic
    {
        private string m_Text = "";

        /// <summary>As in Unity, null sets "".</summary>
        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
    }

    public class Selectable : UIBehaviour, ISelectHandler
    {
        public bool interactable { get; set; } = true;

        public virtual void OnSelect(BaseEventData eventData)
        {
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool m_IsOn;
        private ToggleGroup m_Group;

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group = value;
                if (m_IsOn && value != null)
                {
                    value.TurnOthersOff(this);
                }
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                // allowSwitchOff is never read, so the last toggle on in a group can be turned
                // off, which Unity refuses while allowSwitchOff is false.
                m_IsOn = value;
                if (value && m_Group != null)
                {
                    m_Group.TurnOthersOff(this);
                }
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff { get; set; }

        internal void TurnOthersOff(Toggle on)
        {
            foreach (Toggle toggle in transform.root.GetComponentsInChildren<Toggle>(true))
            {
                if (toggle != on && toggle.group == this)
                {
                    toggle.isOn = false;
                }
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                string text = value ?? "";
                if (m_Text == text)
                {
                    return;
                }
                m_Text = text;
                onValueChanged.Invoke(text);
            }
        }

        public void MoveTextEnd(bool shift)
        {
        }
    }

    public class Slider : Selectable
    {
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        private float m_Value;

        public virtual float value
        {
            get { return m_Value; }
            // Clamps without raising any event; Unity's Slider has an onValueChanged event raised
            // on a change.
            set { m_Value = Mathf.Clamp(value, minValue, maxValue); }
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float>
        {
        }

        private float m_Value;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float size { get; set; } = 1f;

        public float value
        {
            get { return m_Value; }
            set
            {
                // The event fires on every set, even when the value is unchanged, where Unity's
                // Scrollbar fires only on a change.
                m_Value = Mathf.Clamp01(value);
                onValueChanged.Invoke(m_Value);
            }
        }
    }

    public class ScrollRect : UIBehaviour, IDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private Vector2 m_Normalized = new Vector2(0, 1);

        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public float horizontalNormalizedPosition
        {
            get { return m_Normalized.x; }
            set
            {
                // The value is only stored and reported: the content does not move, unlike Unity,
                // where setting it repositions the content.
                m_Normalized.x = value;
                onValueChanged.Invoke(m_Normalized);
            }
        }

        public float verticalNormalizedPosition
        {
            get { return m_Normalized.y; }
            set
            {
                m_Normalized.y = value;
                onValueChanged.Invoke(m_Normalized);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (content != null)
            {
                // The delta moves the content with no bounds or elasticity, and the normalized
                // positions and onValueChanged stay untouched.
                content.anchoredPosition += new Vector2(horizontal ? eventData.delta.x : 0, vertical ? eventData.delta.y : 0);
            }
        }
    }

    public class Dropdown : Selectable
    {
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
    }

    public class LayoutElement : UIBehaviour
    {
    }

    public class RectMask2D : UIBehaviour
    {
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(1920, 1080);

        /// <summary>As in Unity, the scaler handles the screen size every frame.</summary>
        private void Update()
        {
            HandleScaleWithScreenSize();
        }

        /// <summary>
        /// Empty here; Unity's version sets the canvas scale factor from the screen size and
        /// referenceResolution.
        /// </summary>
        protected virtual void HandleScaleWithScreenSize()
        {
        }
    }
}
