// Stand-in for the packages the scripts import: I2 Localization (I2.Loc), Ready Player Me's avatar loader (ReadyPlayerMe),
// Numba.Awaiting (awaiting yield instructions on the main thread) and Numba.Tweens.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using Numba.Awaiting.Engine;
using UnityEngine;
using UnityEngine.Networking;

namespace I2.Loc
{
    /// <summary>The languages are the project's list, Resources/Languages.txt, one a line.</summary>
    public static class LocalizationManager
    {
        private static List<string> _languages;
        public static string CurrentLanguage { get; set; } = "";

        public static List<string> GetAllLanguages() => _languages ??= File.ReadAllLines(Path.Combine(Application.dataPath, "Resources", "Languages.txt"))
            .Select(l => l.Trim()).Where(l => l.Length > 0).ToList();

        public static bool HasLanguage(string language) => GetAllLanguages().Contains(language);
    }
}

namespace ReadyPlayerMe
{
    public enum OutfitGender { None, Masculine, Feminine, Neutral }

    public class AvatarMetadata { public OutfitGender OutfitGender; }

    public class CompletionEventArgs : EventArgs
    {
        public GameObject Avatar { get; set; }
        public string Url { get; set; }
        public AvatarMetadata Metadata { get; set; }
    }

    /// <summary>Fetches the metadata (the URL with .json) and the model, makes a GameObject with an Animator named after the
    /// avatar and raises OnCompleted on the main thread; a failed download raises nothing.</summary>
    public class AvatarLoader
    {
        public event EventHandler<CompletionEventArgs> OnCompleted;

        public void LoadAvatar(string url) => RoutineHelper.Run(Load(url));

        private IEnumerator Load(string url)
        {
            var metadataRequest = UnityWebRequest.Get(url.Substring(0, url.LastIndexOf('.')) + ".json");
            yield return metadataRequest.SendWebRequest();
            var modelRequest = UnityWebRequest.Get(url);
            yield return modelRequest.SendWebRequest();
            if (metadataRequest.result != UnityWebRequest.Result.Success || modelRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Avatar download failed: " + url);
                yield break;
            }
            var gender = JsonDocument.Parse(metadataRequest.downloadHandler.text).RootElement.GetProperty("outfitGender").GetString();
            var avatar = new GameObject(Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath));
            avatar.AddComponent<Animator>();
            OnCompleted?.Invoke(this, new CompletionEventArgs
            {
                Avatar = avatar,
                Url = url,
                Metadata = new AvatarMetadata { OutfitGender = Enum.TryParse<OutfitGender>(gender, true, out var g) ? g : OutfitGender.None }
            });
        }
    }
}

namespace Numba.Awaiting.Engine
{
    public static class ContextHelper
    {
        public static bool IsMainThread => Environment.CurrentManagedThreadId == Player.mainThread;
        public static SynchronizationContext UnitySynchronizationContext => Player.context;
    }

    /// <summary>Completed by RunContinuation; off the main thread it reports completion only through a continuation posted
    /// to the main thread, so an await always resumes there.</summary>
    public class ManualAwaiter : INotifyCompletion
    {
        private readonly object _gate = new object();
        private Action _continuation;
        private volatile bool _completed;

        public bool IsCompleted => _completed && ContextHelper.IsMainThread;
        public void GetResult() { }

        public void OnCompleted(Action continuation)
        {
            lock (_gate)
            {
                if (!_completed) { _continuation = continuation; return; }
            }
            Player.context.Post(_ => continuation(), null);
        }

        public void RunContinuation()
        {
            Action continuation;
            lock (_gate)
            {
                _completed = true;
                continuation = _continuation;
                _continuation = null;
            }
            continuation?.Invoke();
        }
    }

    public class ManualAwaiter<T> : ManualAwaiter
    {
        internal T result;
        public new T GetResult() => result;
    }

    public class RoutineHelper : MonoBehaviour
    {
        private static RoutineHelper _instance;
        public static RoutineHelper Instance => _instance != null ? _instance : _instance = new GameObject("RoutineHelper").AddComponent<RoutineHelper>();

        /// <summary>Starts the routine on the main thread, posting it there first when called from another thread.</summary>
        internal static void Run(IEnumerator routine)
        {
            if (ContextHelper.IsMainThread) Instance.StartCoroutine(routine);
            else Player.context.Post(_ => Instance.StartCoroutine(routine), null);
        }
    }

    /// <summary>An awaiter completes once a coroutine on RoutineHelper.Instance has run the instruction.</summary>
    public static class ExtensionsHelper
    {
        public static ManualAwaiter GetAwaiterForInstuction(YieldInstruction instruction) => Wait(instruction, new ManualAwaiter());
        public static ManualAwaiter GetAwaiterForInstuction(CustomYieldInstruction instruction) => Wait(instruction, new ManualAwaiter());
        public static ManualAwaiter GetAwaiterForEnumerator(IEnumerator enumerator) => Wait(enumerator, new ManualAwaiter());
        public static ManualAwaiter<T> GetAwaiterWithResultForInstuction<T>(T instruction) where T : YieldInstruction =>
            Wait(instruction, new ManualAwaiter<T> { result = instruction });

        private static TAwaiter Wait<TAwaiter>(object instruction, TAwaiter awaiter) where TAwaiter : ManualAwaiter
        {
            RoutineHelper.Run(Routine(instruction, awaiter));
            return awaiter;
        }

        private static IEnumerator Routine(object instruction, ManualAwaiter awaiter)
        {
            yield return instruction;
            awaiter.RunContinuation();
        }
    }
}

namespace Numba.Tweens
{
    /// <summary>Play moves the value from start to end over the frames of the given duration.</summary>
    public class Tween
    {
        private Vector3 _from, _to;
        private Action<Vector3> _setter;
        private float _duration;

        public static Tween Create(Vector3 from, Vector3 to, Action<Vector3> setter, float duration) =>
            new Tween { _from = from, _to = to, _setter = setter, _duration = duration };

        public Tween Play()
        {
            RoutineHelper.Run(Run());
            return this;
        }

        private IEnumerator Run()
        {
            var start = Time.time;
            while (true)
            {
                var k = _duration <= 0 ? 1f : Math.Min(1f, (Time.time - start) / _duration);
                _setter(_from + (_to - _from) * k);
                if (k >= 1f) yield break;
                yield return null;
            }
        }
    }
}
