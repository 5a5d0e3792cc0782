/*
 * Runs the launcher's startup and top-level flow as a singleton component. Awake finds the install
 * folder, picks the version to show, chooses the DEV or PROD link set, registers the URL protocol
 * once per mode, builds the overlay labels and applies user settings. Start reads a --url argument
 * into EventHash and opens authorization. Each Update copies the cloud provider's exhibition load
 * counters into the progress label and forces hover and click on the object named Submit when the
 * pointer is inside its rect but no raycast reaches it. LoadExhibition starts the client process
 * and waits for it to exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ApplicationBehaviour : Singleton<ApplicationBehaviour>
{
    /// <summary>
    /// Static flag shared across panels; the password login path sets it back to false before
    /// authorizing.
    /// </summary>
    public static bool EnterAsGuest = false;
    /// <summary>
    /// These start values equal the PROD set, and Awake reassigns both links for the chosen mode,
    /// so code reading them before Awake sees the PROD values.
    /// </summary>
    public static string EDITOR_LINK = "https://virtual.expohall.example";
    public static string CLOUD_API_LINK = "https://virtual.expohall.example/api/";

    [Header("DEV")]
    [SerializeField] private bool _isDevVersion;
    [Header("MODULES")]
    [SerializeField] private UIController _ui;
    [SerializeField] private LanrolinCloudProvider _cloudProvider;

    public LanrolinCloudProvider CloudProvider => _cloudProvider;

    public UIController UI => _ui;

    public DirectoryInfo CurrentDirectory { get; private set; }

    /// <summary>
    /// Holds the text after the last '=' of a --url argument, and is emptied when an exhibition is
    /// launched.
    /// </summary>
    public string EventHash { get; private set; } = string.Empty;

    private Text _progressLabel;
    private Text _devLabel;
    private string _displayVersion;

    protected override void Awake()
    {
        Application.targetFrameRate = 60;
        base.Awake();

        // In a standalone build the streaming assets sit in <exe>_Data/StreamingAssets, so two
        // Parent steps reach the folder holding the launcher exe. Later steps depend on this,
        // including ReadVersionConf and the client paths.
        CurrentDirectory = new DirectoryInfo(Application.streamingAssetsPath).Parent.Parent;

        // Must run after CurrentDirectory is set, since the candidate paths are built from it;
        // with no readable non-blank version.conf the bundle version is shown instead.
        _displayVersion = ReadVersionConf() ?? Application.version;
        UnityEngine.Debug.Log($"[Launcher] Version={_displayVersion} (bundleVersion={Application.version}) isDevVersion={_isDevVersion} buildGUID={Application.buildGUID}");
        DiagnosticLogger.Log("LAUNCHER_AWAKE", $"version={_displayVersion} isDev={_isDevVersion} buildGUID={Application.buildGUID}");

        // DEV/PROD link selection + Windows URL protocol registration
        if (_isDevVersion)
        {
            EDITOR_LINK = "https://develop.expohall.example";
            CLOUD_API_LINK = "https://develop.expohall.example/api/";
            UnityEngine.Debug.Log("[Launcher] MODE=DEV → develop.expohall.example");
            // DEV and PROD use separate keys, so each mode runs the registrator once. After its
            // key is stored, later runs skip registration even if the registrator failed.
            if (!PlayerPrefs.HasKey("link_protocol_active_dev"))
            {
                RegisterForOpenLanrolinProtocol();
                PlayerPrefs.SetInt("link_protocol_active_dev", 1);
                PlayerPrefs.Save();
            }
            CreateDevIndicator();
            // Runs only in DEV; when the download succeeds it replaces _displayVersion and
            // rewrites the DEV label.
            StartCoroutine(FetchLauncherVersionFromInstaller());
        }
        else
        {
            EDITOR_LINK = "https://virtual.expohall.example";
            CLOUD_API_LINK = "https://virtual.expohall.example/api/";
            UnityEngine.Debug.Log("[Launcher] MODE=PROD → virtual.expohall.example");
            if (!PlayerPrefs.HasKey("link_protocol_active"))
            {
                RegisterForOpenLanrolinProtocol();
                PlayerPrefs.SetInt("link_protocol_active", 1);
                PlayerPrefs.Save();
            }
        }

        // Both paths are siblings of the launcher folder. For a launcher in <root>\Launcher, the
        // client is <root>\VirtualDemocenterClient\VirtualDemocenterClient.exe and the installer
        // is <root>\VirtualDemocenter.exe.
        _lanrolinClientPath = Path.Combine(CurrentDirectory.Parent.FullName, "VirtualDemocenterClient", "VirtualDemocenterClient.exe");
        _lanrolinInstallerPath = Path.Combine(CurrentDirectory.Parent.FullName, @"VirtualDemocenter.exe");

        // Created in both modes; Update writes load progress into this label every frame.
        CreateProgressIndicator();
        UserSettings.ApplyLoadedSettings();
    }

    /// <summary>
    /// Читаем версию из version.conf — ищем рядом с exe, в родительской папке, рядом с данными приложения и в текущей папке.
    /// </summary>
    private string ReadVersionConf()
    {
        // Any exception stops the whole search and returns null, so candidates after the failing
        // one are not tried.
        try
        {
            // Кандидаты путей: лаунчер (рядом с exe), корень инсталлятора, Application.dataPath/.., текущая папка
            var candidates = new[]
            {
                Path.Combine(CurrentDirectory.FullName, "version.conf"),
                Path.Combine(CurrentDirectory.Parent?.FullName ?? "", "version.conf"),
                Path.Combine(Path.GetDirectoryName(Application.dataPath) ?? "", "version.conf"),
                Path.Combine(Environment.CurrentDirectory, "version.conf"),
            };
            // Candidates are checked in order and the first existing file with non-blank content
            // wins; files holding only whitespace are skipped.
            foreach (var p in candidates)
            {
                if (string.IsNullOrEmpty(p)) continue;
                if (File.Exists(p))
                {
                    // Trimming drops a trailing newline so it does not end up in the label text.
                    var text = File.ReadAllText(p, System.Text.Encoding.UTF8).Trim();
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        UnityEngine.Debug.Log($"[Launcher] Read version.conf: {text} ({p})");
                        return text;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogWarning($"[Launcher] Could not read version.conf: {ex.Message}");
        }
        return null;
    }

    /// <summary>
    /// DEV: подтягиваем версию лаунчера с сервера инсталлятора, чтобы индикатор отражал актуальную версию, а не ту, что бандлена в exe.
    /// </summary>
    private IEnumerator FetchLauncherVersionFromInstaller()
    {
        var url = _isDevVersion
            ? "https://installer.expohall.example/files/dev/launcher/version.conf"
            : "https://installer.expohall.example/files/public/launcher/version.conf";

        using (var request = UnityEngine.Networking.UnityWebRequest.Get(url))
        {
            // The request is disposed when the using block ends, after the response or error has
            // been read.
            yield return request.SendWebRequest();
            if (request.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
            {
                var fetched = request.downloadHandler.text?.Trim();
                // Empty or whitespace replies are ignored, which keeps the version from
                // version.conf or the bundle.
                if (!string.IsNullOrWhiteSpace(fetched))
                {
                    _displayVersion = fetched;
                    // The coroutine starts after CreateDevIndicator, so the label normally exists;
                    // the check only avoids writing to a missing label.
                    if (_devLabel != null)
                    {
                        _devLabel.text = BuildDevLabelText();
                    }
                    UnityEngine.Debug.Log($"[Launcher] Version from installer: {_displayVersion}");
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning($"[Launcher] Failed to fetch installer version.conf: {request.error}");
            }
        }
    }

    private string BuildDevLabelText()
    {
        return $"DEV LAUNCHER | develop.expohall.example | v{_displayVersion}";
    }

    /// <summary>
    /// DEV: жёлтая надпись в верхнем правом углу, подтверждает, что exe собран в DEV-режиме. В PROD не создаётся.
    /// </summary>
    private void CreateDevIndicator()
    {
        // DontDestroyOnLoad keeps this overlay alive across scene loads. Sorting order 9999 draws
        // it above the progress overlay at 9998.
        var canvasGO = new GameObject("DevIndicatorCanvas");
        DontDestroyOnLoad(canvasGO);
        var canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 9999;
        canvasGO.AddComponent<CanvasScaler>();
        canvasGO.AddComponent<GraphicRaycaster>();

        var labelGO = new GameObject("DevLabel");
        labelGO.transform.SetParent(canvasGO.transform, false);
        var label = labelGO.AddComponent<Text>();
        label.text = BuildDevLabelText();
        // If this built-in font lookup yields null, Arial.ttf is tried instead.
        label.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (label.font == null)
        {
            label.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        }
        label.fontSize = 14;
        label.color = new Color(1f, 1f, 0f, 0.7f);
        label.alignment = TextAnchor.UpperRight;
        // With raycasting off, the label never catches clicks meant for the UI beneath it.
        label.raycastTarget = false;
        _devLabel = label;

        var rect = labelGO.GetComponent<RectTransform>();
        // The anchors stretch over the right half of the top edge, so the width is half the canvas
        // width plus the 500 from sizeDelta. The top-right pivot with offset (-10, -5) keeps the
        // text 10 units in from the right and 5 down.
        rect.anchorMin = new Vector2(0.5f, 1f);
        rect.anchorMax = new Vector2(1f, 1f);
        rect.pivot = new Vector2(1f, 1f);
        rect.anchoredPosition = new Vector2(-10f, -5f);
        rect.sizeDelta = new Vector2(500f, 30f);
    }

    private void CreateProgressIndicator()
    {
        var canvasGO = new GameObject("ProgressIndicatorCanvas");
        DontDestroyOnLoad(canvasGO);
        var canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sorted just under the DEV label, with no GraphicRaycaster, so this canvas never takes
        // part in UI raycasts.
        canvas.sortingOrder = 9998;
        canvasGO.AddComponent<CanvasScaler>();

        var labelGO = new GameObject("ProgressLabel");
        labelGO.transform.SetParent(canvasGO.transform, false);
        _progressLabel = labelGO.AddComponent<Text>();
        _progressLabel.text = "";
        _progressLabel.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (_progressLabel.font == null)
        {
            _progressLabel.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        }
        _progressLabel.fontSize = 14;
        _progressLabel.color = new Color(1f, 1f, 1f, 0.8f);
        _progressLabel.alignment = TextAnchor.UpperRight;
        _progressLabel.raycastTarget = false;

        var rect = labelGO.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 1f);
        rect.anchorMax = new Vector2(1f, 1f);
        rect.pivot = new Vector2(1f, 1f);
        // Placed 22 units below the top so it sits under the DEV label, which is offset only 5.
        rect.anchoredPosition = new Vector2(-10f, -22f);
        rect.sizeDelta = new Vector2(300f, 20f);
    }

    private void Update()
    {
        // Returns before the Submit handling too, so forced hover and click only work while a
        // cloud provider is assigned.
        if (_progressLabel == null || _cloudProvider == null) return;
        int total = _cloudProvider.ExhibitionsLoadTotal;
        int current = _cloudProvider.ExhibitionsLoadCurrent;
        // With total 5 and current 2 the label reads "Loading: 2/5...". Once current reaches 5 it
        // is cleared, and the empty-text check stops it being cleared again every frame. A total
        // of 0 leaves the text as it is.
        if (total > 0 && current < total)
        {
            _progressLabel.text = $"Loading: {current}/{total}...";
        }
        else if (total > 0 && current >= total && !string.IsNullOrEmpty(_progressLabel.text))
        {
            _progressLabel.text = "";
        }

        // Caching runs first so the hover and click checks have references; both do nothing until
        // an active Submit object has been found.
        EnsureSubmitCached();
        TrackSubmitHover();

        // При ЛКМ — сами проверяем rect, форсим onClick если клик внутри.
        if (Input.GetMouseButtonDown(0))
        {
            TryForceClickSubmit();
        }
    }

    private void TryForceClickSubmit()
    {
        if (!IsSubmitVisibleAndInteractable()) return;
        // Overlay canvases have no world camera, and RectangleContainsScreenPoint treats a null
        // camera as screen space.
        var canvas = _cachedSubmitRect.GetComponentInParent<Canvas>()?.rootCanvas;
        var camera = canvas?.worldCamera;
        Vector2 screenPoint = Input.mousePosition;
        if (!RectTransformUtility.RectangleContainsScreenPoint(_cachedSubmitRect, screenPoint, camera)) return;

        // Если raycast уже достает Submit (или его ребёнка) — normal pointer event обработает.
        // Иначе форсим onClick (fix случая когда clickable area не покрыта raycastTarget).
        var pe = new PointerEventData(EventSystem.current) { position = screenPoint };
        var results = new List<RaycastResult>();
        // Uses EventSystem.current, so an EventSystem must exist in the scene before a click
        // reaches this point.
        EventSystem.current.RaycastAll(pe, results);
        bool hitSubmit = false;
        for (int i = 0; i < results.Count; i++)
        {
            // A hit on any child of the button also counts, because the normal pointer events
            // would reach the button through it.
            if (results[i].gameObject == _cachedSubmitButton.gameObject ||
                results[i].gameObject.transform.IsChildOf(_cachedSubmitButton.transform))
            {
                hitSubmit = true;
                break;
            }
        }
        if (!hitSubmit)
        {
            // Only onClick is invoked; no pointer down or up events are sent to the button.
            _cachedSubmitButton.onClick.Invoke();
            DiagnosticLogger.Log("BTN_FORCE", "Forced Submit.onClick at " + screenPoint + " (raycast had " + results.Count + " hits, none was Submit)");
        }
    }

    /// <summary>
    /// Unity's overloaded null check makes a destroyed button compare equal to null, so
    /// EnsureSubmitCached looks the object up again after it is destroyed.
    /// </summary>
    private LanrolinButton _cachedSubmitButton;
    private RectTransform _cachedSubmitRect;
    private CanvasGroup _cachedSubmitCanvasGroup;
    /// <summary>
    /// True while this code has sent a synthetic pointer enter and still owes the button a matching
    /// exit.
    /// </summary>
    private bool _forceHoverActive;

    private void EnsureSubmitCached()
    {
        if (_cachedSubmitButton != null) return;
        // GameObject.Find only returns active objects, so the search repeats every frame until an
        // active Submit exists.
        var go = GameObject.Find("Submit");
        if (go == null) return;
        _cachedSubmitButton = go.GetComponent<LanrolinButton>();
        _cachedSubmitRect = go.GetComponent<RectTransform>();
        // Takes a CanvasGroup on the object itself or its nearest ancestor, and may be null, in
        // which case only the button's own flag is checked.
        _cachedSubmitCanvasGroup = go.GetComponentInParent<CanvasGroup>();
    }

    /// <summary>
    /// Проверяет, что кнопка Submit видима и интерактивна.
    /// </summary>
    private bool IsSubmitVisibleAndInteractable()
    {
        if (_cachedSubmitButton == null || _cachedSubmitRect == null) return false;
        if (_cachedSubmitCanvasGroup != null)
        {
            // Alpha under 0.01 counts as hidden even when the group is interactable.
            if (!_cachedSubmitCanvasGroup.interactable || _cachedSubmitCanvasGroup.alpha < 0.01f)
            {
                return false;
            }
        }
        if (!_cachedSubmitButton.interactable) return false;
        return true;
    }

    private void TrackSubmitHover()
    {
        // Force hover только когда Submit интерактивен и курсор в его rect.
        if (!IsSubmitVisibleAndInteractable())
        {
            // When the button stops being usable during a forced hover, an exit is sent so it does
            // not stay highlighted.
            if (_forceHoverActive)
            {
                _forceHoverActive = false;
                var pe = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
                _cachedSubmitButton.OnPointerExit(pe);
            }
            return;
        }
        var canvas = _cachedSubmitRect.GetComponentInParent<Canvas>()?.rootCanvas;
        var camera = canvas?.worldCamera;
        Vector2 screenPoint = Input.mousePosition;
        bool contains = RectTransformUtility.RectangleContainsScreenPoint(_cachedSubmitRect, screenPoint, camera);

        // The enter is sent once per stay inside the rect, and only when no raycast reaches Submit
        // or a child; otherwise normal hover handling applies.
        if (contains && !_forceHoverActive)
        {
            // Если raycast уже попадает в Submit или его ребёнка — hover обработается штатно, force не делаем.
            var pe = new PointerEventData(EventSystem.current) { position = screenPoint };
            var raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pe, raycastResults);
            bool raycastHitSubmit = false;
            for (int i = 0; i < raycastResults.Count; i++)
            {
                if (raycastResults[i].gameObject == _cachedSubmitButton.gameObject ||
                    raycastResults[i].gameObject.transform.IsChildOf(_cachedSubmitButton.transform))
                {
                    raycastHitSubmit = true;
                    break;
                }
            }
            if (!raycastHitSubmit)
            {
                _forceHoverActive = true;
                _cachedSubmitButton.OnPointerEnter(pe);
            }
        }
        else if (!contains && _forceHoverActive)
        {
            _forceHoverActive = false;
            var pe = new PointerEventData(EventSystem.current) { position = screenPoint };
            _cachedSubmitButton.OnPointerExit(pe);
        }
    }

    /// <summary>
    /// Diagnostic dump: logs Submit's world and screen corners, its CanvasGroup state and whether
    /// the mouse is inside, then walks up every ancestor logging its screen rect, hit result and
    /// any Canvas, GraphicRaycaster or CanvasGroup.
    /// </summary>
    private void LogSubmitButtonBounds()
    {
        var submitGO = GameObject.Find("Submit");
        if (submitGO == null) { DiagnosticLogger.Log("BTN_BOUNDS", "Submit not found"); return; }
        var rect = submitGO.GetComponent<RectTransform>();
        if (rect == null) { DiagnosticLogger.Log("BTN_BOUNDS", "Submit has no RectTransform"); return; }
        var corners = new Vector3[4];
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indices 0 and 2
        // are the opposite corners used below.
        rect.GetWorldCorners(corners);
        var canvas = submitGO.GetComponentInParent<Canvas>()?.rootCanvas;
        var camera = canvas != null ? canvas.worldCamera : null; // null for overlay mode
        string camName = camera != null ? camera.name : "null(overlay)";
        DiagnosticLogger.Log("BTN_BOUNDS", "Submit world corners: BL=" + corners[0] + " TL=" + corners[1] + " TR=" + corners[2] + " BR=" + corners[3] + " cam=" + camName);
        var screenBL = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
        var screenTR = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);
        // Size is TR minus BL; for BL (100,50) and TR (260,90) it logs size=(160,40).
        DiagnosticLogger.Log("BTN_BOUNDS", "Submit screen: BL=" + screenBL + " TR=" + screenTR + " size=(" + (screenTR.x - screenBL.x) + "," + (screenTR.y - screenBL.y) + ")");
        var cg = submitGO.GetComponentInParent<CanvasGroup>();
        if (cg != null)
        {
            DiagnosticLogger.Log("BTN_BOUNDS", "CanvasGroup alpha=" + cg.alpha + " interactable=" + cg.interactable + " blocksRaycasts=" + cg.blocksRaycasts);
        }
        Vector2 mouse = Input.mousePosition;
        bool contains = RectTransformUtility.RectangleContainsScreenPoint(rect, mouse, camera);
        DiagnosticLogger.Log("BTN_BOUNDS", "RectContains(Submit, mouse, cam)=" + contains);
        // Dump hierarchy: which ancestor (with potential raycastTarget Image) covers mouse position
        var t = submitGO.transform;
        // Ends after the root transform, whose parent is null; the corners array is reused for
        // each level.
        while (t != null)
        {
            var r = t.GetComponent<RectTransform>();
            var canv = t.GetComponent<Canvas>();
            var gr = t.GetComponent<GraphicRaycaster>();
            var cgrp = t.GetComponent<CanvasGroup>();
            if (r != null)
            {
                r.GetWorldCorners(corners);
                var biL = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
                var biT = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);
                bool hit = RectTransformUtility.RectangleContainsScreenPoint(r, mouse, camera);
                string extra = "";
                if (canv != null) extra += " Canvas(mode=" + canv.renderMode + " enabled=" + canv.enabled + ")";
                if (gr != null) extra += " GR";
                if (cgrp != null) extra += " CG(a=" + cgrp.alpha + " i=" + cgrp.interactable + " br=" + cgrp.blocksRaycasts + ")";
                DiagnosticLogger.Log("BTN_HIER", t.name + " BL=" + biL + " TR=" + biT + " contains=" + hit + extra);
            }
            t = t.parent;
        }
    }

    private void ConfigureForLaunchEventByHash(string arg)
    {
        // Keeps everything after the last '='. An argument ending in "=ab12" gives "ab12"; with no
        // '=' LastIndexOf returns -1, so the whole argument is kept.
        var lastIndexOfEqualSign = arg.LastIndexOf('=');
        EventHash = arg.Substring(lastIndexOfEqualSign + 1);
    }

    private void Start()
    {
        var commands = Environment.GetCommandLineArgs();

        // Only the first argument starting with --url is used.
        for (int i = 0; i < commands.Length; i++)
        {
            if (commands[i].StartsWith("--url"))
            {
                ConfigureForLaunchEventByHash(commands[i]);
                break;
            }
        }

        // Authorization opens after EventHash is set.
        _ui.OpenAuthorization();
    }

    private string _lanrolinClientPath = string.Empty;
    private string _lanrolinInstallerPath = string.Empty;

    private void RegisterForOpenLanrolinProtocol()
    {
        // Assumes the launcher exe is named after the product name and sits in CurrentDirectory.
        string launcherFileName = Path.Combine(CurrentDirectory.FullName, Application.productName + ".exe");
        // DEV и PROD регистрируют разные протоколы.
        string protocol = _isDevVersion ? "virtualdemocenterdev" : "virtualdemocenter";
        //Lanrolin registratoc .exe protocol_name "[exe_path] --url=%1"
        string exePath = '"' + "\\\"" + launcherFileName + "\\\"" + " " + '"' + "--url=%1" + '"' + '"';
        // Started without waiting, so Awake goes on before registration finishes and its outcome
        // is never checked.
        Process.Start(Path.Combine(Application.streamingAssetsPath, "Tools", "LanrolinProtocolRegistrator.exe"), protocol + " " + exePath);
    }

    public void OnAuthorizationSucces()
    {
        // A missing profile field logs as "?" or "null" instead of failing the log line.
        DiagnosticLogger.Log("AUTH_SUCCESS", "user=" + (CloudProvider.LocalUserProfile?.first_name ?? "?") + " avatar=" + (CloudProvider.LocalUserProfile?.avatar_data ?? "null"));
        // The main menu gets true on the first launch or when the profile has no avatar_data.
        _ui.OpenMainMenu(UserSettings.IsFirstLaunch || string.IsNullOrEmpty(CloudProvider.LocalUserProfile.avatar_data));
    }

    /// <summary>
    /// The bool argument is not read; the same holds for the FAQ and support handlers.
    /// </summary>
    public void OnCreateYourSpaceClick(bool value)
    {
        Application.OpenURL(EDITOR_LINK);
    }

    public void OnFaqClick(bool value)
    {
        Application.OpenURL("https://faq.expohall.example/topic");
    }
    public void OnSupportClick(bool value)
    {
        Application.OpenURL("https://t.me/expohall_community");
    }

    public async void LoadExhibition(ExhibitionData selectedInfo)
    {
        DiagnosticLogger.Log("LOAD_EXHIBITION", $"id={selectedInfo.Id} name={selectedInfo.Name ?? "?"}");
        // The awaiter window stays up for the whole client session and is hidden only after the
        // client exits.
        UI.SetActiveAwaiterWindow(true);

        // Lets the main loop run for about 100 ms so the awaiter window can be drawn before
        // WaitForExit holds the thread.
        await Task.Delay(100);

        // Cleared before launch, so a hash taken from --url no longer applies once an exhibition
        // is opened here.
        EventHash = string.Empty;

        DiagnosticLogger.Log("LAUNCH_CLIENT", "path=" + _lanrolinClientPath);
        // The client gets "-token <provider token> -exhibitionID <id>"; the process handle is
        // disposed when the method ends.
        using var proc = Process.Start(_lanrolinClientPath, string.Format("-token {0} -exhibitionID {1}", _cloudProvider.Token, selectedInfo.Id));
        DiagnosticLogger.Log("LAUNCH_CLIENT", "pid=" + proc.Id + " waiting for exit...");
        proc.WaitForExit();
        DiagnosticLogger.Log("LAUNCH_CLIENT", "exited with code=" + proc.ExitCode);

        // Settings are reloaded from storage after the client exits and before the awaiter window
        // is hidden.
        UserSettings.LoadSettings(true);
        DiagnosticLogger.Log("LOAD_EXHIBITION", "client returned, hiding awaiter");
        UI.SetActiveAwaiterWindow(false);
    }
}
