// Stand-in for the Unity engine's objects. AddComponent wakes a component (Awake) on an active
// object, Object.Destroy runs OnDestroy, Object.Instantiate copies a GameObject with its children
// and components as the engine does (public fields by value, plain classes such as item data as
// the copy's own) and wakes the copy. Nothing is drawn: a renderer only knows its bounds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        private static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Destroy takes effect at once here: the object reads as destroyed, leaves its parent and
        /// OnDestroy runs before this call returns. Unity waits until the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (Dead(obj)) return;
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                go.transform.SetParent(null, false);
                foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (Component c in go.components.ToArray()) Destroy(c);
                GameObject.All.Remove(go);
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour b && MonoBehaviour.Live.Remove(b)) Send(b, "OnDestroy");
            }
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)(Object)Woken(Copy(original as GameObject, parent, new Dictionary<Object, Object>(), "(Clone)"));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject copy = Copy(original as GameObject, null, new Dictionary<Object, Object>(), "(Clone)");
            copy.transform.localPosition = position;
            copy.transform.localRotation = rotation;
            return (T)(Object)Woken(copy);
        }

        private static GameObject Woken(GameObject go)
        {
            // Only Awake is sent, and it is sent once per behaviour. Unity also sends OnEnable and
            // later Start, and neither is sent here.
            if (go.activeInHierarchy) go.Wake();
            return go;
        }

        private static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map, string suffix)
        {
            var go = new GameObject(original.name + suffix, original.transform.GetType()) { activeSelf = original.activeSelf };
            go.transform.SetParent(parent, false);
            map[original] = go;
            foreach (Component c in original.components)
                map[c] = c is Transform ? go.transform : go.Attach(c.GetType());
            foreach (Transform child in original.transform.children)
                Copy(child.gameObject, go.transform, map, "");
            if (suffix.Length > 0)
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            return go;
        }

        // The fields that the engine serialises: public ones of data, not delegates or dictionaries.
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            // Only public instance fields are copied. Unity also copies private fields marked with
            // SerializeField.
            for (Type t = from.GetType(); t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType;
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(ft) ||
                        ft.IsGenericType && ft.GetGenericTypeDefinition() != typeof(List<>)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
                case IList list:
                    var copied = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copied.Add(CopyValue(item, map));
                    return copied;
            }
            if (value.GetType().IsValueType) return value;
            // Any class instance is copied field by field. Unity serialises a plain class only if
            // it carries the Serializable attribute.
            object plain = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, plain, map);
            return plain;
        }

        internal static void Send(Object target, string message)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            All.Add(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (activeInHierarchy) Wake();
        }

        internal Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public Component AddComponent(Type componentType)
        {
            // Here a second MeshRenderer is attached even if the object already has one. Unity's
            // required-component rule adds a MeshRenderer for TextMesh only when none is there.
            if (componentType == typeof(TextMesh)) Attach(typeof(MeshRenderer));
            Component c = Attach(componentType);
            if (activeInHierarchy) Wake();
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        internal void Wake()
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray())
            {
                if (b.destroyed || MonoBehaviour.Live.Contains(b)) continue;
                MonoBehaviour.Live.Add(b);
                Send(b, "Awake");
            }
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Wake();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public new string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    // The host sends Update (and OnGUI) to every live one each frame.
    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored, so the local values are always kept. In Unity, true
        /// adjusts them so the world pose stays the same.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public Vector3 position => parent == null ? localPosition : parent.TransformPoint(localPosition);
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parent == null ? v : parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parent != null) p = parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        public ShadowCastingMode shadowCastingMode;

        public Material sharedMaterial
        {
            get => sharedMaterials.FirstOrDefault();
            set => sharedMaterials = new[] { value };
        }

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                var world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int corner = 1; corner < 8; corner++)
                    world.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents,
                        new Vector3((corner & 1) * 2 - 1, (corner >> 1 & 1) * 2 - 1, (corner >> 2 & 1) * 2 - 1))));
                return world;
            }
        }

        internal virtual Bounds LocalBounds() => default;
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds() =>
            GetComponent<TextMesh>()?.Measure() ?? GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? default;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        internal override Bounds LocalBounds() => sprite != null ? sprite.bounds : default;
    }

    public class TrailRenderer : Renderer { }
    public class LineRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];

        /// <summary>
        /// This does nothing and no normals are stored.
        /// </summary>
        public void RecalculateNormals() { }

        public Bounds bounds
        {
            get
            {
                var b = new Bounds(vertices.FirstOrDefault(), Vector3.zero);
                foreach (Vector3 v in vertices) b.Encapsulate(v);
                return b;
            }
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader. Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
        /// <summary>
        /// True only for "_Color", whatever the shader. In Unity the answer depends on the shader's
        /// properties.
        /// </summary>
        public bool HasProperty(string name) => name == "_Color";
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect textureRect;

        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(textureRect.width / 100f, textureRect.height / 100f, 0f));

        /// <summary>
        /// The pivot is ignored, so sprite bounds are always centred on the origin. At 100 pixels
        /// per unit, a 200 by 100 rect gives a size of 2 by 1.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, textureRect = rect };
    }

    public class Font : Object
    {
        public Material material = new Material(Shader.Find("GUI/Text Shader"));
    }

    public static class Resources
    {
        /// <summary>
        /// Every call creates a new object named after the path, whatever the path.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            var resource = (T)Activator.CreateInstance(typeof(T), true);
            resource.name = path;
            return resource;
        }
    }

    public enum LightType { Point }
    public enum LightShadows { None }

    public class Light : Component
    {
        public LightType type;
        public Color color = Color.white;
        public float range = 10f, intensity = 1f;
        public LightShadows shadows;
    }

    public enum TextAnchor { MiddleLeft, MiddleCenter }
    public enum TextAlignment { Left, Center }

    public class TextMesh : Component
    {
        public Font font;
        public bool richText = true;
        public string text = "";
        public int fontSize;
        public float characterSize = 1f;
        public Color color = Color.white;
        public TextAnchor anchor;
        public TextAlignment alignment;

        // A glyph half an em wide, a line one em high, tags not drawn.
        internal Bounds Measure()
        {
            string[] lines = (richText ? Regex.Replace(text, "<[^>]+>", "") : text).Split('\n');
            float em = (fontSize == 0 ? 13 : fontSize) * characterSize / 10f;
            var size = new Vector3(lines.Max(l => l.Length) * em / 2f, lines.Length * em, 0f);
            return new Bounds(new Vector3(anchor == TextAnchor.MiddleLeft ? size.x / 2f : 0f, 0f, 0f), size);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { On, Off }
}
