// Stand-in for Unity UI: Text, Image, Slider, Button, RectTransform, and the EventSystems namespace.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RectTransform : Component
    {
        public Vector2 anchoredPosition, sizeDelta;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action a) => listeners.Add(a);
        public void Invoke() { foreach (var a in listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<Action<T0>> listeners = new List<Action<T0>>();
        public void AddListener(Action<T0> a) => listeners.Add(a);
        public void Invoke(T0 arg) { foreach (var a in listeners.ToArray()) a(arg); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour { public Color color = Color.white; }
    public class Text : Graphic { public string text = ""; }
    /// <summary>
    /// fillAmount is not clamped here, whereas Unity's Image clamps it to 0..1 on set.
    /// </summary>
    public class Image : Graphic { public Sprite sprite; public float fillAmount = 1; }

    public class Slider : Behaviour
    {
        float current;
        public float minValue, maxValue = 1;
        [NonSerialized] public Events.UnityEvent<float> onValueChanged = new Events.UnityEvent<float>();
        // the value stays within minValue..maxValue, as Unity's does; a change is told to onValueChanged
        public float value
        {
            get => current;
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, selectedColor = Color.white, disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        /// <summary>
        /// onClick fires here only when Invoke is called directly, whereas in Unity a pointer click
        /// also raises it while the button is interactable.
        /// </summary>
        [NonSerialized] public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }
}
