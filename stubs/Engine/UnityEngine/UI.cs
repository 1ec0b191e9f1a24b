// Engine stand-in: the UI components. Nothing is drawn: a graphic keeps its colour and alpha.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasRenderer
    {
        float alpha = 1f;

        public float GetAlpha() => alpha;
        public void SetAlpha(float value) => alpha = value;
    }

    public class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [NonSerialized] readonly CanvasRenderer renderer = new CanvasRenderer();
        [NonSerialized] float fadeFrom, fadeTo, fadeTime, fadeElapsed;
        [NonSerialized] bool fading, fadeUnscaled;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public CanvasRenderer canvasRenderer => renderer;

        // The alpha reaches its target after duration; at once when duration is 0 or the graphic is inactive.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            fading = false;
            if (duration <= 0 || !gameObject.activeInHierarchy)
            {
                renderer.SetAlpha(alpha);
                return;
            }
            fadeFrom = renderer.GetAlpha();
            fadeTo = alpha;
            fadeTime = duration;
            fadeElapsed = 0;
            fadeUnscaled = ignoreTimeScale;
            fading = true;
        }

        internal override void EngineUpdate()
        {
            if (!fading)
                return;
            fadeElapsed += fadeUnscaled ? Time.unscaledDeltaTime : Time.deltaTime;
            renderer.SetAlpha(Mathf.Lerp(fadeFrom, fadeTo, fadeElapsed / fadeTime));
            fading = fadeElapsed < fadeTime;
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        /// <summary>
        /// A plain field in this stub, so any value is kept as set; Unity clamps fillAmount to the
        /// range 0 to 1.
        /// </summary>
        public float fillAmount = 1f;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public bool interactable = true;

        /// <summary>
        /// These handlers do nothing in this stub; in Unity they change the selection state and its
        /// visual transition.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && interactable)
                onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; Set(m_Value, true); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; Set(m_Value, true); }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set { m_WholeNumbers = value; Set(m_Value, true); }
        }

        public float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        void Set(float input, bool notify)
        {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
                clamped = (float)Math.Round(clamped);
            if (m_Value == clamped)
                return;
            m_Value = clamped;
            if (notify)
                onValueChanged.Invoke(clamped);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        /// <summary>
        /// A plain field in this stub: setting it moves no content, and it never follows the
        /// content. In Unity it is read from, and written to, the content's position.
        /// </summary>
        public float verticalNormalizedPosition = 1f;
    }
}
