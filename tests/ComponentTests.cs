// The shared components and helpers, run through their own code on the engine's player loop in this process.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Numba.Awaiting.Engine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ComponentTests
{
    /// <summary>
    /// Reading Engine.App forces the lazily built application (scene load, application object,
    /// cloud provider) to exist before a test body runs, and fails the test at once if that set-up
    /// left it null.
    /// </summary>
    public ComponentTests() => Assert.NotNull(Engine.App);

    /// <summary>
    /// Reads a whole file from the player's persistent data folder; the tests use it for the
    /// Player.log and Player2.log files the code under test writes.
    /// </summary>
    static string UserFile(string name) => File.ReadAllText(Path.Combine(Application.persistentDataPath, name));

    /// <summary>
    /// Each call makes a new object with one component, so repeated names still give separate
    /// objects; it touches engine objects, so every caller here runs it inside an Engine.Run body.
    /// </summary>
    static T Add<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    static async Task Eventually(Func<bool> condition)
    {
        // Polls up to 100 times, 50 ms apart, so a condition gets roughly five seconds to become
        // true; a condition already true skips the loop.
        for (int i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
        // The condition is checked once more after the loop, so a timeout ends in a plain
        // assertion failure instead of passing silently.
        Assert.True(condition());
    }

    [Fact]
    public Task Timed_alert_closes_only_itself_and_a_question_runs_only_its_own_answers() => Engine.Run(async () =>
    {
        var window = Add<AllertWindow>("Allert");
        var group = window.gameObject.AddComponent<CanvasGroup>();
        var text = Add<TextMeshProUGUI>("Text");
        var menu = new GameObject("BottomMenu");
        var yes = Add<Button>("Yes");
        var no = Add<Button>("No");
        // The window's fields are private and not wired by a scene, so the canvas group, text,
        // menu and buttons are injected by reflection.
        Engine.Set(window, "_canvas", group);
        Engine.Set(window, "_textField", text);
        Engine.Set(window, "_bottomMenu", menu);
        Engine.Set(window, "_yesButton", yes);
        Engine.Set(window, "_noButton", no);

        // A duration of 0.2 seconds makes the alert fade on its own; text and full opacity are set
        // at once, and the wait below sees the alpha reach zero.
        window.ShowAllert("Saved", 0.2f);
        Assert.Equal(("Saved", 1f), (text.text, group.alpha));
        await Eventually(() => group.alpha == 0f);

        string answer = null;
        window.ShowQuestion("Enter?", () => answer = "first yes", () => answer = "first no");
        // A second question replaces the first: clicking No runs only the second question's no
        // callback, and the first pair is never called.
        window.ShowQuestion("Enter now?", () => answer = "yes", () => answer = "no");
        Assert.True(menu.activeSelf && group.blocksRaycasts);
        no.onClick.Invoke();
        Assert.Equal("no", answer);
        // After No has run, Yes still runs the second question's yes callback, so answering once
        // leaves the other button's handler in place.
        yes.onClick.Invoke();
        Assert.Equal("yes", answer);
        // A plain alert hides the yes/no menu that the question showed.
        window.ShowAllert("Failed");
        Assert.False(menu.activeSelf);

        window.ShowAllert("Saved", 0.2f);
        // Showing a question right after a timed alert stops that alert's timer: 400 ms later,
        // twice the 0.2 s duration, the window is still fully visible.
        window.ShowQuestion("Enter now?", () => { }, () => { });
        await Task.Delay(400);
        Assert.Equal(1f, group.alpha);
        // Closing by hand hides the menu as well.
        window.CloseWindow();
        Assert.False(menu.activeSelf);
    });

    [Fact]
    public Task Loading_window_texts_sound_sources_and_error_window() => Engine.Run(async () =>
    {
        var loading = Add<ExhibitionLoadingWindow>("Loading");
        var percent = Add<TextMeshProUGUI>("Percent");
        var size = Add<TextMeshProUGUI>("Size");
        var progress = new GameObject("DownloadingProgress");
        Engine.Set(loading, "DownloadingProgress", progress);
        Engine.Set(loading, "LoadingLabel", new GameObject("LoadingLabel"));
        Engine.Set(loading, "_percentText", percent);
        Engine.Set(loading, "_sizeText", size);
        // Trace: total 120 MB and progress 0.456 give 45.6, shown as 45% (the fraction is dropped,
        // not rounded up), and 0.456 × 120 = 54.72, shown as 54.7 with one decimal.
        loading.SetTotalSize(120);
        loading.UpdateDownloadingTexts(0.456f);
        Assert.Equal(("45%", "54.7 / 120.0 MB"), (percent.text, size.text));
        // Closing resets the total to zero and hides the progress object, so a later update still
        // writes the percentage but shows 0.0 / 0.0 MB.
        loading.CloseWindow();
        loading.UpdateDownloadingTexts(0.5f);
        Assert.Equal(("50%", "0.0 / 0.0 MB", false), (percent.text, size.text, progress.activeSelf));

        var sounds = Add<ExhibitionSoundEffectsController>("Sounds");
        // 4410 samples at 44100 Hz make a 0.1 second clip, short enough for the wait below.
        var click = AudioClip.Create("click", 4410, 1, 44100, false);
        Engine.Set(sounds, "_buttonClick", click);
        // The click is played through a new object named AudioSource, found by name here and
        // expected to be gone once the clip is over.
        sounds.PlayButtonClick();
        var source = GameObject.Find("AudioSource").GetComponent<AudioSource>();
        Assert.True(source.clip == click && source.isPlaying);
        await Eventually(() => GameObject.Find("AudioSource") == null);

        var error = Add<ErrorWindow>("Error");
        Engine.Set(error, "_messageField", Add<TextMeshProUGUI>("Message"));
        // Initialize both fills the message field and writes an "Error: " line with the message to
        // Player.log.
        error.Initialize("Disk is full");
        Assert.Equal("Disk is full", Engine.Get<TextMeshProUGUI>(error, "_messageField").text);
        Assert.Contains("Error: Disk is full", UserFile("Player.log"));
    });

    [Fact]
    public Task Skybox_and_spinner_turn_with_the_frames() => Engine.Run(async () =>
    {
        var skybox = Add<CameraSkyboxBehaviour>("Camera");
        // The skybox needs a material to turn; a panoramic skybox shader is loaded for it.
        Engine.Set(skybox, "_skyBoxMaterial", new Material(Shader.Find("Skybox/Panoramic")));
        var spinner = Add<ImageRotator>("Spinner");
        await Task.Delay(500);
        var turned = Engine.Get<float>(skybox, "_rotation");
        // _rotation is the angle the skybox has turned after half a second of frames; the range is
        // wide because frame timing varies.
        Assert.InRange(turned, 0.3f, 2f);
        // The spinner turns 45 times as far the other way, so its z angle is 360 minus 45 ×
        // turned, compared to one decimal; for turned = 1.0 the spinner shows 315. The range above
        // keeps 45 × turned between 13.5 and 90 degrees, so the angle never wraps past zero.
        Assert.Equal(360 - 45 * turned, spinner.transform.localRotation.eulerAngles.z, 1);
    });

    [Fact]
    public Task Media_resource_type_name_events_and_loading() => Engine.Run(async () =>
    {
        // The type comes from the extension only: upper-case JPG still counts as an image, folders
        // in the path are ignored and a name with no extension is Uncknown.
        Assert.Equal(new[] { EMediaResourceType.Image, EMediaResourceType.Video, EMediaResourceType.PDF, EMediaResourceType.Model, EMediaResourceType.Uncknown },
            Array.ConvertAll(new[] { "a/b.JPG", "c.avi", "d.pdf", "e.obj", "f" }, MediaResource.KnowResourceType));
        // Before Initialize the name is UNCKNOWN, and the test expects it to stay so after
        // initializing with the one-letter file name x.png, while tech.png below yields tech.
        var unnamed = new ImageResource();
        Assert.Equal("UNCKNOWN", unnamed.Name);
        unnamed.Initialize("https://virtual.expohall.example/media/x.png");
        Assert.Equal("UNCKNOWN", unnamed.Name);

        var image = new ImageResource();
        image.Initialize("https://virtual.expohall.example/media/tech.png");
        var events = "";
        image.SelectStatusChanged += (_, v) => events += "select " + v + ";";
        image.RepeatableStatusChanged += (_, v) => events += "repeat " + v + ";";
        image.RepeatableStatusChangedFromRemote += (_, v) => events += "remote " + v + ";";
        // Setting the same select status twice raises SelectStatusChanged only once, as the event
        // string shows.
        image.SetSelectStatus(true);
        image.SetSelectStatus(true);
        // With the second argument true only the remote event fires; with it left out only the
        // local repeatable event fires.
        image.SetRepeatableStatus(true, true);
        image.SetRepeatableStatus(false);
        Assert.Equal(("tech", "select True;remote True;repeat False;"), (image.Name, events));

        // GetPlayable loads the image on first use; the server's picture decodes to a 64 × 48
        // texture, and a second call hands back the same Sprite instance.
        var sprite = (Sprite)await image.GetPlayable();
        Assert.Equal((64, 48), (sprite.texture.width, sprite.texture.height));
        Assert.Same(sprite, await image.GetPlayable());
        var missing = new ImageResource();
        missing.Initialize("https://virtual.expohall.example/media/missing.png");
        // A file the server does not have makes Load throw ApplicationException and leaves
        // IsLoaded false.
        await Assert.ThrowsAsync<ApplicationException>(missing.Load);
        Assert.False(missing.IsLoaded);
    });

    [Fact]
    public void User_profile_string_compressor_dictionary_and_layers()
    {
        var profile = new UserProfile { first_name = "Anna" };
        // The communication id is derived from the string given to Initialize and pinned here;
        // with only first_name set, DisplayName is that name followed by one space.
        profile.Initialize("abc");
        Assert.Equal(("900150983CD24FB0D6963F7D28E17F72", "Anna "), (profile.CommunicationId, profile.DisplayName));
        // Access roles 1 to 3 count as speaker roles; 0 and 4 do not.
        foreach (var (role, speaker) in new[] { (0, false), (1, true), (2, true), (3, true), (4, false) })
        {
            profile.currentExhibitionAccessRole = role;
            Assert.Equal(speaker, profile.HasSpeakerRole);
        }
        // The serialized form meant for other visitors carries the communication id.
        Assert.Contains("\"CommunicationId\":\"900150983CD24FB0D6963F7D28E17F72\"", profile.SerializeForOtherVisitors());

        var dictionary = new MultiKeyDictionary<string, int, string>();
        // ContainsKey on an unknown outer key adds nothing, so the dictionary stays empty.
        Assert.False(dictionary.ContainsKey("hall", 1));
        Assert.Empty(dictionary);
        // Indexing an unknown outer key creates its inner dictionary, which is why merely reading
        // the lobby entry below raises Count to 2.
        dictionary["hall"].Add(1, "stand");
        Assert.True(dictionary.ContainsKey("hall", 1));
        Assert.Empty(dictionary["lobby"]);
        Assert.Equal(2, dictionary.Count);

        // This test method is synchronous, so it blocks on Engine.Run with Wait to get the object
        // work onto the main thread.
        Engine.Run(() =>
        {
            var root = new GameObject("Root");
            var child = new GameObject("Child");
            child.transform.SetParent(root.transform, false);
            // The child is inactive, and the layer change still reaches it.
            child.SetActive(false);
            root.SetLayerRecursively(5);
            Assert.Equal((5, 5), (root.layer, child.layer));
            return Task.CompletedTask;
        }).Wait();
    }

    [Fact]
    public Task Awaiting_frames_threads_yield_instructions_and_tasks() => Engine.Run(async () =>
    {
        var frame = Time.frameCount;
        // WaitForUpdate resumes on a later frame on the main thread; WaitForBackgroundThread moves
        // the rest of the method off it, and the next WaitForUpdate brings it back.
        await new WaitForUpdate();
        Assert.True(Time.frameCount > frame && ContextHelper.IsMainThread);
        await new WaitForBackgroundThread();
        Assert.False(ContextHelper.IsMainThread);
        await new WaitForUpdate();
        Assert.True(ContextHelper.IsMainThread);

        var start = Time.time;
        // WaitForSeconds counts in game time, checked against Time.time.
        await new WaitForSeconds(0.2f);
        Assert.True(Time.time - start >= 0.2f);
        var delay = Task.Delay(100);
        // AsCoroutine lets a Task be awaited on the player loop, and the method continues on the
        // main thread once the task has finished.
        await delay.AsCoroutine();
        Assert.True(delay.IsCompleted && ContextHelper.IsMainThread);
        // CatchErrors on a faulted task that nobody awaits writes its exception to Player.log; the
        // test waits one frame before reading the log.
        Task.FromException(new InvalidOperationException("lost task")).CatchErrors();
        await new WaitForUpdate();
        Assert.Contains("lost task", UserFile("Player.log"));
    });

    [Fact]
    public void Diagnostic_logger_writes_exceptions_with_inner_and_aggregated_ones()
    {
        // Runs on the test thread, outside Engine.Run; this logger writes to Player2.log, not
        // Player.log.
        DiagnosticLogger.LogException("LOAD", new AggregateException("all", new InvalidOperationException("first")));
        DiagnosticLogger.LogException("NOTHING", null);
        var log = UserFile("Player2.log");
        // The aggregate's own line lists its inner message in parentheses, followed by an [inner]
        // line and an [agg0] line for its first aggregated exception, both naming the inner
        // exception type.
        Assert.Contains("EXCEPTION: LOAD | AggregateException: all (first)", log);
        Assert.Contains("EXCEPTION: LOAD [inner] | InvalidOperationException: first", log);
        Assert.Contains("EXCEPTION: LOAD [agg0] | InvalidOperationException: first", log);
        // A null exception is logged as an ERROR line instead of throwing.
        Assert.Contains("ERROR: NOTHING | null exception", log);
    }

    [Fact]
    public void Certificate_handler_accepts_only_the_pinned_public_key()
    {
        var handler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
        // ValidateCertificate is non-public, so it is called by reflection with the raw
        // certificate bytes.
        var validate = typeof(AcceptAllCertificatesSignedWithASpecificPublicKey).GetMethod("ValidateCertificate", BindingFlags.Instance | BindingFlags.NonPublic);
        bool Accepts(byte[] data) => (bool)validate.Invoke(handler, new object[] { data });
        var pinned = RSA.Create();
        // The pinned key is read from the handler's own PUB_KEY field as hex and imported as an
        // RSA public key.
        pinned.ImportRSAPublicKey(Convert.FromHexString((string)typeof(AcceptAllCertificatesSignedWithASpecificPublicKey)
            .GetField("PUB_KEY", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)), out _);
        using var issuer = RSA.Create(2048);
        var now = DateTimeOffset.UtcNow;
        // This certificate carries the pinned public key but is signed by an unrelated issuer key,
        // so its acceptance shows the check compares the subject's key rather than the signer.
        var request = new CertificateRequest(new X500DistinguishedName("CN=virtual.expohall.example"), new PublicKey(pinned), HashAlgorithmName.SHA256);
        var signed = request.Create(new X500DistinguishedName("CN=Issuer"), X509SignatureGenerator.CreateForRSA(issuer, RSASignaturePadding.Pkcs1), now, now.AddDays(1), new byte[] { 1 });
        // Self-signed with the issuer's key, so its public key differs from the pinned one.
        var other = new CertificateRequest("CN=other", issuer, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(now, now.AddDays(1));
        Assert.True(Accepts(signed.RawData));
        Assert.False(Accepts(other.RawData));
        // Empty and malformed input must come back as false; an exception inside the method would
        // surface here as TargetInvocationException and fail the test.
        Assert.False(Accepts(Array.Empty<byte>()));
        Assert.False(Accepts(new byte[] { 1, 2, 3 }));
    }

    [Fact]
    public Task Visit_and_leave_metrics_reach_the_server_and_the_loading_scene_shows_a_failed_sign_in() => Engine.Run(async () =>
    {
        var cloud = Engine.App.CloudProvider;
        // A successful sign-in yields true with an empty message.
        Assert.Equal((true, ""), await cloud.TryAuthorization("visitor@expo.example", "exhibition2026"));
        // The metric calls are not awaited, so the test polls the server until the exit has
        // arrived and then checks that both records carry the value 3.
        cloud.Metric_ExhibitionEnter(3);
        cloud.Metric_ExhibitionExit(3);
        await Eventually(() => Engine.Server.Visitor.Leaves.Count > 0);
        Assert.Equal((3, 3), (Engine.Server.Visitor.Visits[0], Engine.Server.Visitor.Leaves[0]));

        var scene = Add<LoadingSceneBehaviour>("LoadingScene");
        var menu = Add<LoadingSceneMenuManager>("Menu");
        var errorCanvas = new GameObject("ErrorCanvas");
        errorCanvas.SetActive(false);
        Engine.Set(scene, "_menuManager", menu);
        Engine.Set(menu, "_errorCanvas", errorCanvas);
        Engine.Set(menu, "_errorTextField", Add<TextMeshProUGUI>("ErrorText"));
        // The scene's sign-in is not awaited either; a wrong password ends with the error canvas
        // shown and the server's message in the error text field.
        scene.TryAuthorization("visitor@expo.example", "wrong");
        await Eventually(() => errorCanvas.activeSelf);
        Assert.Equal("Invalid username or password", Engine.Get<TMP_Text>(menu, "_errorTextField").text);
    });

    [Fact]
    public Task Cloud_calls_answered_by_an_error_page_fail_without_throwing() => Engine.Run(async () =>
    {
        // Port 0 lets the system pick a free port; MapFallback answers every path with the same
        // HTML page.
        await using var page = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
        page.MapFallback(() => Results.Content("<html><body>Service unavailable</body></html>", "text/html"));
        await page.StartAsync();
        // The test points WEB_STANDIN at this page so the cloud calls below are answered with HTML
        // instead of the data they expect.
        Environment.SetEnvironmentVariable("WEB_STANDIN", page.Urls.First());
        try
        {
            var cloud = Engine.App.CloudProvider;
            // Sign-in reports the no-answer message, the exhibition fetch returns false, and
            // refreshing the profile completes without throwing.
            Assert.Equal((false, "No responce from the server"), await cloud.TryAuthorization("visitor@expo.example", "exhibition2026"));
            Assert.False(await cloud.TryGetExhibitions());
            await cloud.RefreshProfile();
        }
        finally
        {
            // The variable is process-wide, so it is set back to the shared server's address even
            // when an assertion fails.
            Environment.SetEnvironmentVariable("WEB_STANDIN", Engine.Server.Url);
        }
    });
}
