// Stand-in for the Unity engine's object model (UnityEngine): objects, components, transforms, assets and the static services the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model: an object equals null once destroyed, a GameObject owns its
    /// components with its transform first, Instantiate deep-clones a hierarchy and points
    /// references inside it at the copies, and the asset, file, time, input, log and prefs services
    /// read from disk, the environment or static fields. Changes to activity, parents and
    /// components are reported to Player.Refresh.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute { public Type type; public RequireComponent(Type type) { this.type = type; } }

    public class Object
    {
        private string _name = "";
        internal bool destroyed;
        public virtual string name { get => _name; set => _name = value; }

        static bool Gone(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => (object)a == (object)b || (Gone(a) && Gone(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object obj, float t = 0f) => Player.Destroy(obj, t);
        /// <summary>
        /// Does nothing here, while in Unity it keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

        /// <summary>Deep-clones a GameObject hierarchy (or a component's), pointing references inside it at the clone's own parts.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original is not GameObject && original is not Component)
            {
                var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                foreach (var f in Fields(original.GetType())) f.SetValue(copy, f.GetValue(original));
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            Player.loading++;
            var clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component))
                foreach (var f in Fields(pair.Key.GetType()).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
            clone.transform.SetParent(parent, worldPositionStays);
            Player.loading--;
            Player.Refresh(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer };
            go.SetActiveQuiet(source.activeSelf);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var comp in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(comp.GetType(), true);
                map[comp] = copy;
                go.Attach(copy);
            }
            foreach (Transform child in source.transform)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static object Remap(object value, Dictionary<Object, Object> map) => value switch
        {
            Object o when map.TryGetValue(o, out var m) => m,
            Events.UnityEventBase e => e.CloneFor(map),
            IList list when value.GetType().IsGenericType => Activator.CreateInstance(value.GetType(), list),
            _ => value
        };

        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset;
        public int layer;
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent != null ? transform.parent.gameObject.activeInHierarchy : !asset);

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            // Every GameObject gets a RectTransform here, whereas Unity gives a plain Transform to
            // objects that are not part of a UI.
            transform = new RectTransform();
            Attach(transform);
            Player.roots.Add(this);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour m) Player.behaviours.Add(m);
        }

        internal void SetActiveQuiet(bool value) => activeSelf = value;

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            Player.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (components.All(c => !r.type.IsInstanceOfType(c))) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Player.Refresh(this, c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        /// <summary>Finds an active object by name or by the end of its path.</summary>
        public static GameObject Find(string name) => Player.All().FirstOrDefault(g => g.activeInHierarchy && Player.Matches(g, name));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Player.Tree(gameObject).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool awoken, live, started;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; Player.Refresh(gameObject, this); }
        }
        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Vector3 position
        {
            // World position here is only the sum of the parents' local positions, whereas Unity
            // also applies each parent's rotation and scale.
            get => (_parent != null ? _parent.position : Vector3.zero) + localPosition;
            set => localPosition = value - (_parent != null ? _parent.position : Vector3.zero);
        }
        /// <summary>
        /// Reads and writes the local rotation, whereas Unity's rotation is in world space.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var world = position;
            if (_parent != null) _parent.children.Remove(this); else Player.roots.Remove(gameObject);
            _parent = newParent;
            if (newParent != null) newParent.children.Add(this); else Player.roots.Add(gameObject);
            if (worldPositionStays) position = world;
            Player.Refresh(gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            // On a root transform this does nothing, whereas Unity also reorders root objects in
            // the scene.
            var list = _parent != null ? _parent.children : null;
            if (list == null) return;
            list.Remove(this);
            list.Insert(Math.Min(index, list.Count), this);
        }

        public void DetachChildren()
        {
            foreach (var child in children.ToList()) child.SetParent(null, true);
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t._parent) if (t == parent) return true;
            return false;
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            // relativeTo is ignored and the angles simply add, whereas Unity composes the rotation
            // in the chosen space.
            var e = localRotation.eulerAngles + eulers;
            localRotation = new Quaternion { eulerAngles = new Vector3(Repeat(e.x), Repeat(e.y), Repeat(e.z)) };
        }

        static float Repeat(float angle) => ((angle % 360f) + 360f) % 360f;

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    /// <summary>Keeps a screen rectangle: anchoredPosition and sizeDelta about the parent's centre; a root canvas is the whole screen.</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta = new Vector2(100, 100);

        internal Rect ScreenRect
        {
            get
            {
                var canvas = gameObject.GetComponent<Canvas>();
                if (_parent == null || (canvas != null && _parent.GetComponentInParent<Canvas>() == null))
                    return new Rect(0, 0, Player.ScreenWidth, Player.ScreenHeight);
                var p = ((RectTransform)_parent).ScreenRect;
                return new Rect(p.center.x + anchoredPosition.x - sizeDelta.x / 2, p.center.y + anchoredPosition.y - sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
            }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = ScreenRect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0);
            fourCornersArray[1] = new Vector3(r.x, r.yMax, 0);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0);
            fourCornersArray[3] = new Vector3(r.xMax, r.y, 0);
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) => rect.ScreenRect.Contains(screenPoint);
        /// <summary>
        /// Returns the point unchanged and ignores the camera, whereas Unity uses the camera to
        /// project the point onto the screen.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public Camera worldCamera;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Canvas>() is Canvas c) root = c;
                return root;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Camera : Behaviour { }
    public class Animator : Behaviour { public bool applyRootMotion; public RuntimeAnimatorController runtimeAnimatorController; }
    public class RuntimeAnimatorController : Object { }
    public class Font : Object { }
    /// <summary>
    /// Any name gives a new shader here, whereas Unity returns null for a shader it cannot find.
    /// </summary>
    public class Shader : Object { public static Shader Find(string name) => new Shader { name = name }; }

    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        public Material(Shader shader) { name = shader.name; }
        public void SetFloat(string name, float value) => _floats[name] = value;
    }

    public enum TextureFormat { RGBA32 }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture2D : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
        /// <summary>
        /// Does nothing, whereas Unity uploads the texture's pixel changes to the graphics card.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            new Sprite { texture = texture, name = $"{texture.width}x{texture.height}" };
    }

    public static class ImageConversion
    {
        /// <summary>Reads the width and height of PNG or JPEG bytes into the texture.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Only the size is read and no pixels are decoded, whereas Unity fills the texture
            // with the image.
            if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P')
            {
                tex.width = BigEndian(data, 16, 4);
                tex.height = BigEndian(data, 20, 4);
                return true;
            }
            for (int i = 2; data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length; i += 2 + BigEndian(data, i + 2, 2))
            {
                if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xC3)
                {
                    tex.height = BigEndian(data, i + 5, 2);
                    tex.width = BigEndian(data, i + 7, 2);
                    return true;
                }
            }
            return false;
        }

        static int BigEndian(byte[] d, int at, int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++) v = (v << 8) | d[at + i];
            return v;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Once true, isPlaying stays true, whereas in Unity it turns false when the clip ends or
        /// playback stops.
        /// </summary>
        public void Play() => isPlaying = clip != null;
    }

    public static class AudioListener { public static float volume = 1f; }

    public static class QualitySettings
    {
        /// <summary>
        /// A fixed list here, whereas Unity returns the quality levels set in the project.
        /// </summary>
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
    }

    public class YieldInstruction { }
    public class Coroutine : YieldInstruction { internal bool done; }
    public class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public class AsyncOperation : YieldInstruction
    {
        private volatile bool _done;
        public bool isDone { get => _done; internal set => _done = value; }
    }
    public class AssetBundleRequest : AsyncOperation { }

    /// <summary>Reads assets from &lt;dataPath&gt;/Resources: a model file is a GameObject with an Animator, a .controller an animator controller.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            var key = typeof(T).Name + ":" + path;
            if (_loaded.TryGetValue(key, out var cached)) return (T)cached;
            var dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)) : null;
            if (file == null) return null;
            Object asset = null;
            var ext = Path.GetExtension(file).ToLowerInvariant();
            if (typeof(T) == typeof(GameObject) && (ext == ".fbx" || ext == ".obj" || ext == ".glb" || ext == ".prefab"))
            {
                var go = new GameObject(Path.GetFileName(path)) { asset = true };
                Player.roots.Remove(go);
                go.AddComponent<Animator>();
                asset = go;
            }
            else if (typeof(T) == typeof(RuntimeAnimatorController) && ext == ".controller")
                asset = new RuntimeAnimatorController { name = Path.GetFileName(path) };
            _loaded[key] = asset;
            return (T)asset;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public enum RuntimePlatform { LinuxPlayer }

    public static class Application
    {
        public static int targetFrameRate = -1;
        static readonly Assembly Entry = Assembly.GetEntryAssembly();
        public static string productName => Entry.GetName().Name;
        public static string version => Entry.GetName().Version.ToString(3);
        public static string buildGUID => Entry.ManifestModule.ModuleVersionId.ToString("N");
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, productName + "_Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        /// <summary>The per-user folder; the UNITY_USER_DIR variable moves it (tests do).</summary>
        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("UNITY_USER_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", productName);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string consoleLogPath => Path.Combine(persistentDataPath, "Player.log");

        public static void OpenURL(string url) => Player.Print("OpenURL " + url);
        public static void Quit() => Player.quit = true;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        internal static bool buttonDown;
        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// Only button 0 is reported, whereas Unity also answers for the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && buttonDown;
    }

    public static class Debug
    {
        static readonly object Gate = new object();
        static void Write(string kind, object message)
        {
            lock (Gate)
            {
                var text = kind + message;
                Console.Error.WriteLine(text);
                try { File.AppendAllText(Application.consoleLogPath, text + "\n"); } catch (IOException) { }
            }
        }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    /// <summary>Persists in prefs.json in the per-user folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");
        static Dictionary<string, string> Values => _values ??= File.Exists(FilePath)
            ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Values[key] = value.ToString();
        public static void SetString(string key, string value) => Values[key] = value;
        public static string GetString(string key) => Values.TryGetValue(key, out var v) ? v : "";
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void Save() => File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Values));
    }
}
