// Stand-in for Unity's immediate-mode GUI, uGUI's Button and UnityEvent, and the EventSystems'
// handlers. Nothing is drawn: GUI.Window calls its function at once, and GUI.Drawn records the
// labels and buttons of a pass; the host presses a button by its text (GUI.Pressed) or types into
// the n-th text field (GUI.Typed) for the next pass.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum CursorLockMode { None, Locked }
    public enum EventType { Repaint, KeyDown, Used }
    public enum KeyCode { None = 0, Escape = 27 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed here. Unity reports the real window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Event
    {
        public static Event current { get; set; } = new Event();
        public EventType type;
        public KeyCode keyCode;
        public void Use() => type = EventType.Used;
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
        public string text = "";
    }

    public class GUIStyle
    {
        public int fontSize;
        public bool richText;
        public TextAnchor alignment;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; richText = other.richText; alignment = other.alignment; }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle(), button = new GUIStyle(), textField = new GUIStyle(),
            textArea = new GUIStyle(), toggle = new GUIStyle(), box = new GUIStyle();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;

        public static readonly List<string> Drawn = new List<string>();
        public static string Pressed;
        public static readonly Dictionary<int, string> Typed = new Dictionary<int, string>();
        internal static int fields;

        internal static bool Press(string text)
        {
            Drawn.Add(text);
            if (!enabled || text != Pressed) return false;
            Pressed = null;
            return true;
        }

        internal static string Field(string text, int maxLength) =>
            Typed.TryGetValue(fields++, out string typed) ? (typed.Length > maxLength ? typed.Substring(0, maxLength) : typed) : text;

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            func(id);
            return clientRect;
        }

        public static void Box(Rect position, GUIContent content) { }
        public static bool Button(Rect position, GUIContent content) => Press(content.text);
        public static void DragWindow() { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        /// <summary>
        /// The position comes back unchanged, so nothing here ever scrolls.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Drawn.Add(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Drawn.Add(text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Press(text);
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => GUI.Field(text, maxLength);
        public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) => GUI.Field(text, maxLength);

        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options)
        {
            for (int i = 0; i < texts.Length; i++)
                if (GUI.Press(texts[i])) selected = i;
            return selected;
        }
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// The rect always sits at 0,0 with the requested size. Unity places it in the current
        /// layout.
        /// </summary>
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => new Rect(0f, 0f, width, height);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void Invoke() => _calls.ForEach(call => call());
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }

    public class PointerEventData
    {
        public Vector2 delta;
        public int clickCount;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}
