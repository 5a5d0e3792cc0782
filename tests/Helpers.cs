// Test helpers: the stand-in server hosted in-process, the launcher run as a user runs it (its own copy of the install
// folder the start lays out, the console on stdin and stdout), and the engine's player loop run in-process.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Numba.Awaiting.Engine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Hosts the cloud server in this process on a free local port; the constructor blocks until it is
/// listening and records the first bound address.
/// </summary>
public sealed class Server : IDisposable
{
    public readonly WebApplication App = CloudServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
    public readonly string Url;
    public Server() { App.StartAsync().Wait(); Url = App.Urls.First(); }
    /// <summary>
    /// Store is the server's live data, so tests can read tokens and accounts or change them while
    /// a launcher runs.
    /// </summary>
    public Store Store => App.Data();
    /// <summary>
    /// The seeded account that SignIn's default login refers to.
    /// </summary>
    public Account Visitor => Store.Find("visitor@expo.example");
    public void Dispose() => App.DisposeAsync().AsTask().Wait();
}

/// <summary>
/// Runs the launcher as a separate dotnet process on a fresh copy of the build folder, with
/// separate temporary install and user folders that Dispose deletes.
/// </summary>
public sealed class Launcher : IDisposable
{
    /// <summary>
    /// Walks up from the test binaries' folder to the first folder holding Launcher.slnx.
    /// </summary>
    public static readonly string Repo = FindRepo(AppContext.BaseDirectory);
    public readonly string Install = Directory.CreateTempSubdirectory("install").FullName;
    public readonly string User = Directory.CreateTempSubdirectory("user").FullName;
    readonly Server _server;
    readonly StringBuilder _output = new StringBuilder();
    Process _process;

    public Launcher(Server server, params string[] args)
    {
        _server = server;
        Copy(Path.Combine(Repo, "build"), Install);
        // Removing settings.json makes each launcher start without saved settings, so the first
        // start writes the file afresh.
        File.Delete(Path.Combine(Install, "settings.json"));
        Start(args);
    }

    /// <summary>
    /// Output lines arrive on a thread-pool thread, so the buffer is read and written under the
    /// same lock.
    /// </summary>
    public string Output { get { lock (_output) return _output.ToString(); } }
    public string Log => File.ReadAllText(Path.Combine(User, "Player2.log"));
    public string Settings => Path.Combine(Install, "settings.json");
    /// <summary>
    /// Waits up to ten seconds for the process to end and reports whether it did.
    /// </summary>
    public bool Exited => _process.WaitForExit(10000);

    /// <summary>Starts the launcher again on the same install and user folders (a restart).</summary>
    public void Start(params string[] args)
    {
        // A running launcher is told to quit and must exit before the new one starts on the same
        // folders.
        if (_process != null) { Send("quit"); Assert.True(Exited); }
        // Clearing the buffer makes Output, Screen and WaitOutput see only the new process.
        lock (_output) _output.Clear();
        var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(Path.Combine(Install, "Launcher", "Launcher.dll"));
        foreach (var a in args) info.ArgumentList.Add(a);
        // The child gets the server address and its user folder through these environment
        // variables.
        info.Environment["WEB_STANDIN"] = _server.Url;
        info.Environment["UNITY_USER_DIR"] = User;
        _process = Process.Start(info);
        _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        // Error output is read and dropped so the child never stalls on a full stderr pipe.
        _process.ErrorDataReceived += (_, e) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        // Start returns only after a screen dump shows the sign-in form.
        Until(s => s.Contains("Authorization/Login"));
    }

    public void Send(params string[] commands)
    {
        foreach (var c in commands) _process.StandardInput.WriteLine(c);
    }

    public string Screen()
    {
        // Counts the completed dumps before asking for a new one; a dump is complete once its end
        // marker is printed, so with two markers present the loop waits for a third.
        var ends = Count(Output);
        Send("screen");
        for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < 10; Thread.Sleep(20))
        {
            var text = Output;
            // Returns from the last dump header to the end of the output.
            if (Count(text) > ends) return text.Substring(text.LastIndexOf("--- screen"));
        }
        throw new TimeoutException("no screen\n" + Output);
    }

    /// <summary>Polls the screen until it meets the condition.</summary>
    public string Until(Func<string, bool> condition, int seconds = 30)
    {
        var screen = "";
        // Each round asks for a fresh screen, so a round takes the screen wait plus 100 ms; the
        // deadline is checked between rounds.
        for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < seconds; Thread.Sleep(100))
            if (condition(screen = Screen())) return screen;
        // The last screen seen goes into the message to show what was on screen instead.
        throw new TimeoutException("screen never met the condition:\n" + screen);
    }

    public string Until(string text, int seconds = 30) => Until(s => s.Contains(text), seconds);

    public void WaitOutput(string text)
    {
        // Searches the whole output since the last start, not one screen, for up to 30 seconds.
        for (var watch = Stopwatch.StartNew(); !Output.Contains(text); Thread.Sleep(50))
            if (watch.Elapsed.TotalSeconds > 30) throw new TimeoutException("never printed " + text + "\n" + Output);
    }

    /// <summary>Signs in and waits for the main menu with nothing loading.</summary>
    public string SignIn(string login = "visitor@expo.example", string password = "exhibition2026")
    {
        Send("type Login " + login, "type Authorization/Password " + password, "click Submit");
        // The method waits until the main menu tabs are shown and no Awaiter: entry remains.
        return Until(s => s.Contains("MainMenu/Tabs") && !s.Contains("Awaiter:"));
    }

    public void Dispose()
    {
        // Kills the whole process tree if the launcher is still running, so the folders can be
        // deleted.
        if (!_process.HasExited) _process.Kill(true);
        Directory.Delete(Install, true);
        Directory.Delete(User, true);
    }

    /// <summary>
    /// Splitting on the marker gives one more piece than there are markers.
    /// </summary>
    static int Count(string text) => text.Split("--- end ---").Length - 1;

    /// <summary>
    /// Recursive; each step trims a trailing slash and moves to the parent folder.
    /// </summary>
    static string FindRepo(string dir) => File.Exists(Path.Combine(dir, "Launcher.slnx")) ? dir : FindRepo(Path.GetDirectoryName(dir.TrimEnd('/')));

    /// <summary>
    /// Copies files, then recurses into each subfolder; the target is a new temporary folder, so no
    /// file already exists there.
    /// </summary>
    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
    }
}

/// <summary>The player loop on a thread of its own; Run executes a body on it (the main thread) and waits for it.</summary>
public static class Engine
{
    /// <summary>
    /// Static fields start in order: the server and the player thread come up first, and the
    /// application is built lazily on first use of App.
    /// </summary>
    public static readonly Server Server = Start();
    static readonly Lazy<ApplicationBehaviour> _app = new Lazy<ApplicationBehaviour>(() => Run(() =>
    {
        // The link protocol preference is set to 1 before the scene loads.
        PlayerPrefs.SetInt("link_protocol_active", 1);
        ApplicationBehaviour app = null;
        // The application object is created in the callback given to LoadScene, and the cloud
        // provider is injected into its private field.
        SceneManager.LoadScene("Tests", () =>
        {
            var go = new GameObject("Application");
            app = go.AddComponent<ApplicationBehaviour>();
            Set(app, "_cloudProvider", go.AddComponent<LanrolinCloudProvider>());
        });
        // The factory takes Result, so the first caller of App blocks until the main thread has
        // run this body.
        return Task.FromResult(app);
    }).Result);

    public static ApplicationBehaviour App => _app.Value;

    static Server Start()
    {
        // The user folder variable is set to a new temporary folder before the player thread
        // starts.
        Environment.SetEnvironmentVariable("UNITY_USER_DIR", Directory.CreateTempSubdirectory("engine").FullName);
        var server = new Server();
        Environment.SetEnvironmentVariable("WEB_STANDIN", server.Url);
        // A background thread, so the running player loop does not keep the test process alive.
        new Thread(() => Player.Run()) { IsBackground = true }.Start();
        return server;
    }

    /// <summary>
    /// Wraps a body with no result so it can share the generic path.
    /// </summary>
    public static Task Run(Func<Task> body) => Run(async () => { await body(); return true; });

    public static Task<T> Run<T>(Func<Task<T>> body)
    {
        var done = new TaskCompletionSource<T>();
        // The body is posted to the player loop's synchronization context, so it and its
        // continuations run on the main thread; its result or exception completes the task.
        ContextHelper.UnitySynchronizationContext.Post(async _ =>
        {
            try { done.SetResult(await body()); }
            catch (Exception e) { done.SetException(e); }
        }, null);
        // A body that neither finishes nor fails within 60 seconds makes the returned task fail
        // with a TimeoutException.
        return done.Task.WaitAsync(TimeSpan.FromSeconds(60));
    }

    /// <summary>
    /// Reads or writes a field by name, including private and static ones, through Field.
    /// </summary>
    public static T Get<T>(object target, string field) => (T)Field(target.GetType(), field).GetValue(target);
    public static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);

    /// <summary>
    /// Looks on the object's own type first and then on each base type, so private fields declared
    /// in a parent class are found too.
    /// </summary>
    static FieldInfo Field(Type type, string name) =>
        type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) ?? Field(type.BaseType, name);
}
