// Stand-in for UnityEngine.UI (Graphic, Image, Text, Selectable, Button, Slider, Scrollbar, ScrollRect)
// and RectTransformUtility. Nothing is drawn: the components keep their state; a click on a Button
// (passed on by the host) invokes onClick when the button is active, enabled and interactable;
// setting a Slider's or Scrollbar's value invokes onValueChanged, as in Unity.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Controls only store state; Slider and Scrollbar invoke onValueChanged only when the clamped
    /// value changes.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public Color color { get { return m_Color; } set { m_Color = value; } }

        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;

        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }

        public Image image
        {
            // Falls back to the object's own Image. Unity's getter gives only targetGraphic as an
            // Image, and Unity's Awake fills an unset targetGraphic from the object's Graphic.
            get { return (m_TargetGraphic as Image) ?? GetComponent<Image>(); }
            set { m_TargetGraphic = value; }
        }

        public virtual bool IsInteractable() { return m_Interactable; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Any click counts here, as the event data holds no button; Unity acts only on the
            // left button.
            if (IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();
        public float minValue;
        public float maxValue = 1f;

        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float value
        {
            get { return m_Value; }
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped != m_Value)
                {
                    m_Value = clamped;
                    m_OnValueChanged.Invoke(clamped);
                }
            }
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }

        public float value
        {
            get { return m_Value; }
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (clamped != m_Value)
                {
                    m_Value = clamped;
                    m_OnValueChanged.Invoke(clamped);
                }
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public bool inertia = true;
        public bool horizontal = true;
        public bool vertical = true;
        public RectTransform content;
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>Screen-space overlay canvas: a RectTransform's world position is in screen pixels.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 position = rect.position;
            Vector3 scale = rect.lossyScale;
            Rect local = rect.rect;
            Rect screen = new Rect(position.x + local.x * scale.x, position.y + local.y * scale.y, local.width * scale.x, local.height * scale.y);
            // Ignores cam and rotation and takes the rect as axis-aligned in screen pixels; Unity
            // maps the point through cam onto the plane of a rotated rect.
            return rect.gameObject.activeInHierarchy && screen.Contains(screenPoint);
        }
    }
}
