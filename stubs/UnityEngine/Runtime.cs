// Stand-in for Unity: Time, Input, Camera, Screen, Cursor, Application, Debug, GUI, assets (Sprite, Texture2D, Font, AudioClip),
// Animator, SpriteRenderer, AudioSource, LayerMask and Grid.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        internal static void reset() { time = unscaledTime = deltaTime = unscaledDeltaTime = 0; timeScale = 1; fixedDeltaTime = 0.02f; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, BackQuote,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        internal static HashSet<KeyCode> hostHeld = new HashSet<KeyCode>();
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; internal set; }
        internal static void newFrame() { last = held; held = new HashSet<KeyCode>(hostHeld); }
        internal static void reset() { hostHeld.Clear(); held.Clear(); last.Clear(); mousePosition = Vector3.zero; }

        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => held.Contains(k) && !last.Contains(k);
        public static bool GetKeyUp(KeyCode k) => !held.Contains(k) && last.Contains(k);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => GetKeyUp(KeyCode.Mouse0 + b);
        // the virtual buttons of the default input settings: Fire1 is the left mouse button, Fire2 the right one
        static KeyCode button(string name) => name == "Fire1" ? KeyCode.Mouse0 : name == "Fire2" ? KeyCode.Mouse1 : throw new ArgumentException("Input Button " + name + " is not setup.");
        /// <summary>
        /// Any name other than Fire1 or Fire2 throws in this stub, whereas Unity's default input
        /// settings define more buttons, such as Fire3 and Jump.
        /// </summary>
        public static bool GetButton(string name) => GetKey(button(name));
        public static bool GetButtonDown(string name) => GetKeyDown(button(name));
        public static bool GetButtonUp(string name) => GetKeyUp(button(name));
    }

    public class Camera : Behaviour
    {
        public static Camera main { get { var g = GameObject.FindGameObjectWithTag("MainCamera"); return g == null ? null : g.GetComponent<Camera>(); } }
        // screen coordinates are world coordinates in this stand-in: the host points in the world
        public Vector3 ScreenToWorldPoint(Vector3 p) => new Vector3(p.x, p.y, transform.position.z + p.z);
    }

    /// <summary>
    /// These are fixed values in this stub, whereas Unity reports the size of the actual window.
    /// </summary>
    public static class Screen { public static int width = 1920, height = 1080; }
    public static class Cursor { public static bool visible = true; }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static LogCallback logCallbacks { set { logMessageReceived = value; } }
        internal static void log(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);
        public static void Quit() { }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.log(message?.ToString() ?? "Null", Environment.StackTrace, LogType.Log);
        public static void LogError(object message) => Application.log(message?.ToString(), Environment.StackTrace, LogType.Error);
        public static void LogException(Exception e) => Application.log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
    }

    public class Event
    {
        public static Event current => new Event();
        public Vector2 mousePosition => Input.mousePosition;
    }

    // GUI keeps what was drawn this frame so a host can show it
    public static class GUI
    {
        public static readonly List<string> drawn = new List<string>();
        public static void DrawTexture(Rect r, Texture2D t) => drawn.Add($"texture {t?.name} at ({r.x:F1}, {r.y:F1})");
        public static string TextArea(Rect r, string text) { drawn.Add(text); return text; }
    }

    public class Texture2D : Object { public Texture2D(int w, int h) { } }
    public class Font : Object { }
    public class Sprite : Object
    {
        public Rect rect = new Rect(0, 0, 16, 16);
        public static Sprite Create(Rect r) => new Sprite { rect = r };
    }
    public class AudioClip : Object
    {
        public float length = 0.5f;
        public static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1, maxDistance = 500, spatialBlend, dopplerLevel = 1;
        public bool loop;
        public AudioRolloffMode rolloffMode;
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        /// <summary>
        /// No clip ever ends in this stub, so isPlaying stays true until Stop or Pause, whereas
        /// Unity clears it when a clip that does not loop finishes.
        /// </summary>
        public void Play() { isPlaying = true; isPaused = false; }
        public void Pause() { if (isPlaying) { isPlaying = false; isPaused = true; } }
        public void UnPause() { if (isPaused) { isPlaying = true; isPaused = false; } }
        public void Stop() { isPlaying = isPaused = false; }
    }

    public class Renderer : Component { public bool enabled = true; }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    // the Animator keeps the state played and the parameters set, so they can be read
    public class Animator : Behaviour
    {
        public string state = "";
        internal Dictionary<string, float> floats = new Dictionary<string, float>();
        internal HashSet<string> triggers = new HashSet<string>();
        public void Play(string stateName) { state = stateName; }
        public void SetFloat(string n, float v) { floats[n] = v; }
        public float GetFloat(string n) => floats.TryGetValue(n, out var v) ? v : 0f;
        /// <summary>
        /// A trigger stays set here until ResetTrigger, whereas Unity also clears it when a
        /// transition consumes it.
        /// </summary>
        public void SetTrigger(string n) { triggers.Add(n); }
        public void ResetTrigger(string n) { triggers.Remove(n); }
        public bool IsTriggerSet(string n) => triggers.Contains(n);
    }

    public static class LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string n) => Array.IndexOf(names, n);
    }

    public class Grid : Behaviour { }
}
