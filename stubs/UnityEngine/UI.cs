// A stand-in for the Unity engine: the canvas and the UI components (UnityEngine.UI), as plain holders of their state.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasRenderer : Component
    {
        /// <summary>
        /// The body is empty, so nothing is stored or drawn, unlike Unity, where this sets the
        /// material and texture that the CanvasRenderer renders with.
        /// </summary>
        public void SetMaterial(Material material, Texture texture) { }
    }
}

namespace UnityEngine.Rendering
{
    // Only named by a using directive in the game's scripts.
    internal static class RenderingNamespace { }
}

namespace UnityEngine.UI
{
    /// <summary>Something drawn on a canvas; with raycastTarget it is what a pointer over its rect hits.</summary>
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        protected bool Usable { get { return interactable && isActiveAndEnabled; } }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>
        /// Any pointer button counts here, unlike Unity's Button, which returns without invoking
        /// onClick unless the left button was clicked.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (Usable)
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        bool isOnValue;

        public bool isOn
        {
            get { return isOnValue; }
            set
            {
                if (value != isOnValue)
                {
                    isOnValue = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Any pointer button flips the value here, unlike Unity's Toggle, which ignores clicks
        /// that are not from the left button.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (Usable)
            {
                isOn = !isOn;
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        [SerializeField]
        string textValue = "";

        public string text
        {
            get { return textValue; }
            set
            {
                string old = textValue;
                textValue = value ?? "";
                if (old != textValue)
                {
                    onValueChanged.Invoke(textValue);
                }
            }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public float minHeight = -1, preferredHeight = -1;
    }

    [Serializable]
    public class RectOffset
    {
        public int right;
    }

    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    public class VerticalLayoutGroup : LayoutGroup { }
}
