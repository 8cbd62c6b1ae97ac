// Stand-in for Unity's UI (UnityEngine.UI) and event interfaces (UnityEngine.EventSystems): the
// components' state only, nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        /// <summary>Listeners are added in code, so a clone starts with none.</summary>
        [NonSerialized] public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>Fires only while active, enabled and interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Password }
        public class OnChangeEvent : UnityEvent<string> { }

        static InputField focused;

        public ContentType contentType;
        [NonSerialized] public OnChangeEvent onValueChanged = new OnChangeEvent();
        [SerializeField] string text_ = "";

        /// <summary>Setting a new text fires onValueChanged.</summary>
        public string text
        {
            get => text_;
            set
            {
                if (text_ == (value ?? "")) return;
                text_ = value ?? "";
                onValueChanged.Invoke(text_);
            }
        }

        /// <summary>True from Select or ActivateInputField until another field is selected.</summary>
        public bool isFocused => focused == this;
        public void Select() => focused = this;
        public void ActivateInputField() => focused = this;
        /// <summary>
        /// Empty here. In Unity this rebuilds the field's displayed label.
        /// </summary>
        public void ForceLabelUpdate() { }
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// A plain field here. Unity's Scrollbar.value clamps to 0 to 1 and raises onValueChanged.
        /// </summary>
        public float value;
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
    }

    public class LayoutElement : MonoBehaviour
    {
        public float minHeight;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 scrollDelta;
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IScrollHandler { void OnScroll(PointerEventData eventData); }
}
