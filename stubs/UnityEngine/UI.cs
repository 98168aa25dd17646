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
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour { public Color color = Color.white; }
    public class Text : Graphic { public string text = ""; }
    public class Image : Graphic { public Sprite sprite; public float fillAmount = 1; }

    public class Slider : Behaviour
    {
        float current;
        public float minValue, maxValue = 1;
        // the value stays within minValue..maxValue, as Unity's does
        public float value { get => current; set => current = Mathf.Clamp(value, minValue, maxValue); }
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
        [NonSerialized] public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }
}
