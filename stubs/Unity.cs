// Stand-in for the Unity engine, uGUI and TextMeshPro as the plug-in uses them. Nothing is
// rendered: objects keep their state, a RectTransform keeps its layout and answers world corners
// inside one 1920x1080 overlay canvas at scaleFactor 1, and Input reports what the host sets for
// the current frame.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave = 61,
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
    }

    public enum KeyCode
    {
        None = 0,
        F5 = 286,
        LeftControl = 306,
    }

    /// <summary>
    /// Unlike Unity's Object, this stub has no equality override, so a destroyed object does not
    /// compare equal to null.
    /// </summary>
    public class Object
    {
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// Unity defers destruction to the end of the frame and also destroys components. This stub
        /// unlinks the whole object tree at once and does nothing for a component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
                go.DestroyTree();
        }

        /// <summary>
        /// A no-op here, since this stub has no scenes. In Unity it keeps the object alive across
        /// scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Components of type T on active objects, as the game finds what is in the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.Live.Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform, so adding one to a UI object returns this one.
            transform = Attach(new RectTransform());
            Live.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => transform is T t ? t : Attach(new T());

        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : Component =>
            GetComponent<T>() ?? transform.Children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

        /// <summary>An active object by name.</summary>
        public static GameObject Find(string name) => Live.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        internal void DestroyTree()
        {
            foreach (var child in transform.Children.ToArray())
                child.gameObject.DestroyTree();
            transform.SetParent(null, false);
            Live.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored here. Unity adjusts the local position so the world
        /// position is kept, but this stub stores no positions on a plain Transform.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }

        /// <summary>A descendant by name, or by a path of names such as "Panel/Close".</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.Children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }
    }

    public sealed class RectTransform : Transform
    {
        private static readonly Vector2 Screen = new Vector2(1920f, 1080f);

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }

        // The offsets are the rect's edges from its anchors; setting one edge keeps the other.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        // A root rect is the canvas, which fills the screen; world units are screen pixels.
        private RectTransform ParentRect => parent as RectTransform;

        private Vector2 Size => ParentRect == null
            ? Screen
            : Vector2.Scale(ParentRect.Size, anchorMax - anchorMin) + sizeDelta;

        private Vector2 WorldPivot => ParentRect == null
            ? Vector2.Scale(Screen, pivot)
            : ParentRect.WorldPivot - Vector2.Scale(ParentRect.Size, ParentRect.pivot)
              + Vector2.Scale(ParentRect.Size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot))
              + anchoredPosition;

        /// <summary>Bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Vector2 min = WorldPivot - Vector2.Scale(Size, pivot);
            Vector2 max = min + Size;
            corners[0] = new Vector3(min.x, min.y, 0f);
            corners[1] = new Vector3(min.x, max.y, 0f);
            corners[2] = new Vector3(max.x, max.y, 0f);
            corners[3] = new Vector3(max.x, min.y, 0f);
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    /// <summary>The host sets keys, buttons and the mouse for a frame, then calls NextFrame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        private static readonly HashSet<int> ButtonsHeld = new HashSet<int>();
        private static readonly HashSet<int> ButtonsDown = new HashSet<int>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => KeysHeld.Contains(key);

        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);

        public static bool GetMouseButton(int button) => ButtonsHeld.Contains(button);

        public static bool GetMouseButtonDown(int button) => ButtonsDown.Contains(button);

        public static void SetKey(KeyCode key, bool held) => Set(KeysHeld, KeysDown, key, held);

        public static void SetMouseButton(int button, bool held) => Set(ButtonsHeld, ButtonsDown, button, held);

        /// <summary>What went down counts as down for one frame only.</summary>
        public static void NextFrame()
        {
            KeysDown.Clear();
            ButtonsDown.Clear();
        }

        private static void Set<T>(HashSet<T> held, HashSet<T> down, T item, bool isHeld)
        {
            if (isHeld && held.Add(item))
                down.Add(item);
            else if (!isHeld)
                held.Remove(item);
        }
    }

    public sealed class AudioClip : Object
    {
        private float[] _data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _data = new float[lengthSamples * channels],
            };

        public bool SetData(Il2CppStructArray<float> data, int offsetSamples) => Copy(data.Items, 0, _data, offsetSamples * channels);

        public bool GetData(float[] data, int offsetSamples) => Copy(_data, offsetSamples * channels, data, 0);

        private static bool Copy(float[] from, int fromIndex, float[] to, int toIndex)
        {
            Array.Copy(from, fromIndex, to, toIndex, Math.Min(from.Length - fromIndex, to.Length - toIndex));
            return true;
        }
    }

    public class AudioSource : Behaviour { }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);

        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction _listeners;

        public void AddListener(UnityAction call) => _listeners += call;

        public void Invoke() => _listeners?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> _listeners;

        public void AddListener(UnityAction<T0> call) => _listeners += call;

        public void Invoke(T0 arg0) => _listeners?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic { }

    public struct ColorBlock
    {
        public Color highlightedColor;
        public Color pressedColor;
    }

    public class Selectable : Behaviour
    {
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get; set; }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight,
        }

        private float _value;

        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get => _value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers)
                v = MathF.Round(v);
            if (v == _value)
                return;
            _value = v;
            if (notify)
                onValueChanged.Invoke(v);
        }
    }

    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode
        {
            ScaleWithScreenSize,
        }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : Behaviour { }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Center,
        MidlineLeft,
    }

    public enum TextOverflowModes
    {
        Ellipsis,
    }

    public class TMP_FontAsset : UnityEngine.Object { }

    public static class TMP_Settings
    {
        // No fonts without a renderer, so labels keep their own.
        public static TMP_FontAsset defaultFontAsset => null;
    }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; }
        public float fontSize { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public TMP_FontAsset font { get; set; }
    }
}
