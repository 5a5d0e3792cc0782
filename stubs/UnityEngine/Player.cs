// Stand-in for the Unity player: the player loop with Unity's synchronization context, lifecycle messages and coroutines,
// and the console that stands in for the renderer and input (stdout is the screen, commands come on stdin).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        internal const int ScreenWidth = 1920, ScreenHeight = 1080;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static int loading;
        internal static volatile bool quit;
        internal static int mainThread = -1;
        internal static readonly UnitySynchronizationContext context = new UnitySynchronizationContext();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly object printGate = new object();
        static float waitUntil;

        internal static void Bind()
        {
            mainThread = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>Runs frames until Application.Quit; with a console, each line read is one command and the end of input quits.</summary>
        public static void Run(TextReader console = null)
        {
            Bind();
            if (console != null)
            {
                new Thread(() =>
                {
                    string line;
                    while ((line = console.ReadLine()) != null) commands.Enqueue(line);
                    commands.Enqueue("quit");
                }) { IsBackground = true }.Start();
            }
            while (!quit)
            {
                var begin = clock.Elapsed.TotalSeconds;
                Frame();
                var rest = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60) - (clock.Elapsed.TotalSeconds - begin);
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }

        static void Frame()
        {
            var now = (float)clock.Elapsed.TotalSeconds;
            Time.deltaTime = Time.frameCount == 0 ? 0f : now - Time.time;
            Time.time = now;
            Time.frameCount++;
            foreach (var b in behaviours.ToList()) if (b.live && !b.started) { b.started = true; Send(b, "Start"); }
            if (now >= waitUntil && commands.TryDequeue(out var command)) Execute(command);
            context.Run();
            foreach (var b in behaviours.ToList()) if (b.live && b.started) Send(b, "Update");
            foreach (var r in routines.ToList()) if (!r.handle.done && Ready(r)) Step(r);
            routines.RemoveAll(r => r.handle.done);
            Input.buttonDown = false;
            foreach (var d in doomed.Where(d => d.at <= now).ToList()) { doomed.Remove(d); Kill(d.obj); }
        }

        internal static void Send(Component c, string message)
        {
            if (c is not MonoBehaviour || c.destroyed) return;
            var key = (c.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = c.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            try { method?.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Brings Awake, OnEnable and OnDisable in line with the objects' active and enabled state.</summary>
        internal static void Refresh(GameObject go, Component only = null)
        {
            if (loading > 0) return;
            foreach (var g in only != null ? new[] { go } : Tree(go).ToArray())
            {
                foreach (var b in (only != null ? new[] { only } : g.components.ToArray()).OfType<Behaviour>())
                {
                    if (g.destroyed || b.destroyed) continue;
                    var active = g.activeInHierarchy;
                    if (active && !b.awoken) { b.awoken = true; Send(b, "Awake"); }
                    var run = active && b.enabled && !b.destroyed;
                    if (run && !b.live) { b.live = true; Send(b, "OnEnable"); }
                    else if (!run && b.live) { b.live = false; Send(b, "OnDisable"); }
                }
            }
        }

        internal static void Destroy(Object obj, float t) => doomed.Add((obj, Time.time + t));

        static void Kill(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var g in Tree(go).Reverse().ToList()) { foreach (var c in g.components.ToList()) Finish(c); g.destroyed = true; }
                if (go.transform._parent != null) go.transform._parent.children.Remove(go.transform); else roots.Remove(go);
            }
            else if (obj is Component c) { Finish(c); c.gameObject.components.Remove(c); }
            else obj.destroyed = true;
        }

        static void Finish(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.live) { b.live = false; Send(b, "OnDisable"); }
                if (b.awoken) Send(b, "OnDestroy");
            }
            c.destroyed = true;
            if (c is MonoBehaviour m) behaviours.Remove(m);
        }

        internal static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToList())
                foreach (var g in Tree(child.gameObject)) yield return g;
        }

        internal static IEnumerable<GameObject> All() => roots.ToList().SelectMany(Tree);

        /// <summary>Names joined by '/', with #k after a name that several siblings share.</summary>
        internal static string PathOf(GameObject go)
        {
            var siblings = go.transform._parent != null ? go.transform._parent.children.Select(t => t.gameObject).ToList() : roots;
            var same = siblings.Where(s => s.name == go.name).ToList();
            var segment = same.Count > 1 ? go.name + "#" + (same.IndexOf(go) + 1) : go.name;
            return go.transform._parent != null ? PathOf(go.transform._parent.gameObject) + "/" + segment : segment;
        }

        internal static bool Matches(GameObject go, string path)
        {
            var full = PathOf(go);
            return full == path || full.EndsWith("/" + path);
        }

        internal static void Print(string text)
        {
            lock (printGate) Console.Out.WriteLine(text);
        }

        // ---- coroutines ----
        class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object wait;
            public float until;
            public int frame;
            public Coroutine handle = new Coroutine();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { owner = owner };
            r.stack.Push(routine);
            Step(r);
            if (!r.handle.done) routines.Add(r);
            return r.handle;
        }

        static bool Ready(Routine r)
        {
            if (r.owner == null || !r.owner.gameObject.activeInHierarchy) { r.handle.done = true; return false; }
            return r.wait switch
            {
                WaitForSeconds _ => Time.time >= r.until,
                AsyncOperation op => op.isDone,
                Coroutine c => c.done,
                _ => Time.frameCount > r.frame
            };
        }

        static void Step(Routine r)
        {
            while (r.stack.Count > 0)
            {
                var top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); break; }
                if (!more) { r.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { r.stack.Push(nested); continue; }
                r.wait = top.Current;
                r.frame = Time.frameCount;
                if (r.wait is WaitForSeconds w) r.until = Time.time + w.seconds;
                return;
            }
            r.handle.done = true;
        }

        // ---- the console: renderer and input ----
        struct View { public GameObject go; public Canvas canvas; public bool shown, rays; public int order; }

        static List<View> Views()
        {
            var list = new List<View>();
            foreach (var root in roots.ToList()) Walk(root, null, true, true, list);
            return list;
        }

        static void Walk(GameObject go, Canvas canvas, bool shown, bool rays, List<View> list)
        {
            if (!go.activeInHierarchy) return;
            var cv = go.GetComponent<Canvas>();
            if (cv != null) { if (!cv.enabled) return; canvas = cv; }
            var cg = go.GetComponent<CanvasGroup>();
            if (cg != null && cg.enabled) { shown &= cg.alpha >= 0.01f; rays &= cg.blocksRaycasts; }
            list.Add(new View { go = go, canvas = canvas, shown = shown, rays = rays, order = list.Count });
            foreach (var child in go.transform.children.ToList()) Walk(child.gameObject, canvas, shown, rays, list);
        }

        /// <summary>Graphics with raycastTarget under the point, topmost first.</summary>
        internal static List<GameObject> Raycast(Vector2 point) => Views()
            .Where(v => v.canvas != null && v.rays && v.go.GetComponent<Graphic>() is Graphic g && g.enabled && g.raycastTarget
                        && ((RectTransform)v.go.transform).ScreenRect.Contains(point))
            .OrderByDescending(v => v.canvas.rootCanvas.sortingOrder).ThenByDescending(v => v.order)
            .Select(v => v.go).ToList();

        static GameObject Target(string path)
        {
            var views = Views().Where(v => Matches(v.go, path)).ToList();
            var found = views.LastOrDefault(v => v.shown && v.canvas != null).go ?? views.LastOrDefault().go;
            if (found == null) Print("no such object: " + path);
            return found;
        }

        static void Execute(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            var path = parts.Length > 1 ? parts[1] : "";
            var value = parts.Length > 2 ? parts[2] : "";
            GameObject target;
            switch (parts[0])
            {
                case "screen": Print(Screen()); break;
                case "click":
                case "hover":
                    if ((target = Target(path)) == null) break;
                    Input.mousePosition = ((RectTransform)target.transform).ScreenRect.center;
                    Input.buttonDown = parts[0] == "click";
                    break;
                case "type":
                    if ((target = Target(path)) == null) break;
                    if (target.GetComponent<InputField>() is InputField field) field.text = value;
                    if (target.GetComponent<TMP_InputField>() is TMP_InputField tmp) tmp.text = value;
                    break;
                case "select":
                    if ((target = Target(path))?.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
                        dropdown.value = dropdown.options.FindIndex(o => o.text == value);
                    break;
                case "slide":
                    if ((target = Target(path))?.GetComponent<Slider>() is Slider slider)
                        slider.value = float.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case "wait": waitUntil = Time.time + float.Parse(path, CultureInfo.InvariantCulture); break;
                case "quit": Application.Quit(); break;
                default: Print("unknown command: " + line); break;
            }
        }

        static string Screen()
        {
            var lines = new List<string> { "--- screen (language " + I2.Loc.LocalizationManager.CurrentLanguage + ") ---" };
            foreach (var v in Views().Where(v => v.shown && v.canvas != null))
            {
                var text = Describe(v.go);
                if (text.Length > 0) lines.Add(PathOf(v.go) + ": " + text);
            }
            var camera = All().Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.isActiveAndEnabled);
            foreach (var root in roots.ToList().Where(r => r.activeInHierarchy && r.transform.children.Any(c => c.GetComponent<Animator>() != null)))
            {
                if (camera != null && Math.Abs(root.transform.position.y - camera.transform.position.y) > 50) continue;
                var models = root.transform.children.Select(c => c.localPosition.z > 0.01f ? "[" + c.name + "]" : c.name);
                lines.Add("avatars " + root.name + ": " + string.Join(", ", models));
            }
            lines.Add("--- end ---");
            return string.Join("\n", lines);
        }

        static string Describe(GameObject go)
        {
            var parts = new List<string>();
            foreach (var c in go.components)
            {
                switch (c)
                {
                    case TMP_Text t: parts.Add("\"" + t.text + "\""); break;
                    case Text t: parts.Add("\"" + t.text + "\""); break;
                    case InputField f: parts.Add("[" + f.text + "]"); break;
                    case TMP_InputField f: parts.Add("[" + f.text + "]"); break;
                    case Toggle t: parts.Add("toggle " + (t.isOn ? "on" : "off") + (t.interactable ? "" : " disabled")); break;
                    case Button b: parts.Add(b.interactable ? "button" : "button disabled"); break;
                    case Slider s: parts.Add("slider " + s.value.ToString("0.##", CultureInfo.InvariantCulture)); break;
                    case TMP_Dropdown d: parts.Add("dropdown " + (d.value < d.options.Count ? d.options[d.value].text : "")); break;
                    case Image i when i.sprite != null: parts.Add("sprite " + i.sprite.name); break;
                    case Image i when !i.color.Equals(Color.white): parts.Add("colour " + i.color); break;
                }
            }
            return string.Join("; ", parts);
        }
    }

    /// <summary>Unity's synchronization context: work posted from any thread runs on the main thread at the next frame.</summary>
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == Player.mainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void Run()
        {
            for (int n = _queue.Count; n > 0 && _queue.TryDequeue(out var work); n--)
            {
                try { work.Item1(work.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Builds a scene in code with no messages sent, then activates it: Awake and OnEnable reach every active object.</summary>
        public static void LoadScene(string sceneName, Action build)
        {
            Player.Bind();
            Player.loading++;
            // The scene name is ignored in this stub: build runs at once and objects already in
            // the scene stay. Unity's LoadScene(name) instead loads the named scene from the build
            // settings, finishes the load in the next frame, and in single mode first unloads the
            // scenes that are open.
            try { build(); }
            finally { Player.loading--; }
            foreach (var root in Player.roots.ToList()) Player.Refresh(root);
        }
    }
}
