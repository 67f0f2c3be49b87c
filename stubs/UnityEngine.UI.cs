// Stand-in for Unity UI (its events, controls, layout and event system) and TextMeshPro: controls hold their state; nothing is laid out or drawn.
using System;

namespace UnityEngine.Events
{
    /// <summary>
    /// Imitates Unity UI controls, events and event system plus TextMeshPro text; controls only
    /// hold state.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction listeners;
        public void AddListener(UnityAction call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> listeners;
        public void AddListener(UnityAction<T0> call) => listeners += call;
        public void Invoke(T0 arg0) => listeners?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public struct Navigation
    {
        public enum Mode { Automatic, Explicit }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Navigation navigation;
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new();
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        private float current;

        public float value { get => current; set { if (Set(value)) onValueChanged.Invoke(current); } }
        public void SetValueWithoutNotify(float input) => Set(input);
        private bool Set(float input)
        {
            var previous = current;
            current = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) current = MathF.Round(current);
            return current != previous;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new();
    }

    public class Toggle : Selectable
    {
        /// <summary>
        /// Setting isOn raises nothing here, unlike Unity's Toggle, which invokes onValueChanged.
        /// </summary>
        public bool isOn;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode verticalFit;
    }

    public class LayoutElement : MonoBehaviour
    {
        public float minHeight, preferredHeight;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here, whereas Unity queues the layout to be rebuilt.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        private void OnEnable() => current = this;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left }

    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text = "";
        public float fontSize = 24f;
        public bool enableAutoSizing, raycastTarget = true;
        public TextAlignmentOptions alignment;
    }
}
