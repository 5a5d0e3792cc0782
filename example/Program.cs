// The start: does the engine's part for the launcher. It builds the launcher's scene in code, with the serialized fields and
// the buttons' and toggles' handlers set as the saved scene has them, activates it and runs the player loop with the console.
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Prefix for the avatar model entries below; it ends in a slash, so appending a file name such
    /// as man-1.glb gives a path directly under it.
    /// </summary>
    const string Models = "https://models.expohall.example/avatars/";

    public static void Main(string[] args)
    {
        // args.Contains uses default string equality, so only the exact, case-sensitive argument
        // --dev sets the flag; it is read now and passed in when the callback builds the scene.
        SceneManager.LoadScene("Launcher", () => BuildScene(args.Contains("--dev")));
        Player.Run(Console.In);
    }

    /// <summary>
    /// Objects are created before the Set calls that store them, so cross-references such as the
    /// authorization panel's sub-panels and the final UIController and ApplicationBehaviour fields
    /// are assigned only once every target exists.
    /// </summary>
    static void BuildScene(bool isDevVersion)
    {
        var application = new GameObject("Application");
        var app = application.AddComponent<ApplicationBehaviour>();
        // Both behaviours live on one Application object; the provider reaches the application
        // through _cloudProvider at the end.
        var cloud = application.AddComponent<LanrolinCloudProvider>();

        var camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 1, -3);
        Set(camera.AddComponent<CameraSkyboxBehaviour>(), "_skyBoxMaterial", new Material(Shader.Find("Skybox/Panoramic")));
        new GameObject("EventSystem").AddComponent<EventSystem>();

        var canvas = NewCanvas("Canvas", 0);
        var ui = canvas.AddComponent<UIController>();
        var prefabs = new GameObject("Prefabs");
        // Inactive holder: children built under it, such as the exhibition row template, are
        // inactive in the hierarchy and never appear on a canvas.
        prefabs.SetActive(false);

        // Sign-in, registration and guest panels.
        var authorization = Panel("Authorization", canvas.transform, true);
        var authorizationPanel = authorization.gameObject.AddComponent<AuthorizationPanel>();
        var login = Field("Login", authorization.transform, 0, 150);
        var password = Field("Password", authorization.transform, 0, 80);
        // Placed at x -170 under the password field; targetGraphic is the box, and graphic is the
        // Checkmark child, which the toggle shows only while it is on.
        var remember = Node("Remember", authorization.transform, -170, 20, 40, 40).AddComponent<Toggle>();
        remember.targetGraphic = remember.gameObject.AddComponent<Image>();
        remember.graphic = Node("Checkmark", remember.transform, 0, 0, 30, 30).AddComponent<Image>();
        Label("Label", remember.transform, 120, 0, "Remember me");
        var submit = NewButton("Submit", authorization.transform, 0, -50, "Sign in", authorizationPanel.OnSubmitClick);
        // With both this Image and its label ignoring raycasts, a pointer hit finds no graphic on
        // this button; its onClick listener is still wired.
        submit.GetComponent<Image>().raycastTarget = false;
        NewButton("Register", authorization.transform, -160, -140, "Register", authorizationPanel.OnRegisterClick);
        var guest = NewButton("Guest", authorization.transform, 160, -140, "Enter as guest", authorizationPanel.OnEnterAsGuestClick);
        // The tooltip label sits 60 units above the button and starts hidden.
        guest._tooltip = Tooltip(guest.transform, "Enter without an account");
        NewButton("ForgotPassword", authorization.transform, 0, -220, "Forgot password?", authorizationPanel.OnForgotPasswordClick);

        // Both sub-panels are children of the authorization panel and start hidden; their contents
        // sit at x 650 (registration) and x -650 (guest) relative to it.
        var registration = Panel("Registration", authorization.transform, false);
        var registrationPanel = registration.gameObject.AddComponent<RegistrationPanel>();
        Set(registrationPanel, "_canvasGroup", registration);
        Set(registrationPanel, "_loginInput", Field("Email", registration.transform, 650, 200));
        Set(registrationPanel, "_passwordInput", Field("Password", registration.transform, 650, 130));
        Set(registrationPanel, "_firstNameInput", Field("FirstName", registration.transform, 650, 60));
        Set(registrationPanel, "_lastNameInput", Field("LastName", registration.transform, 650, -10));
        NewButton("RegistrationSubmit", registration.transform, 650, -100, "Register", registrationPanel.OnSubmitClick);
        NewButton("Cancel", registration.transform, 650, -170, "Cancel", registrationPanel.OnCancelClick);

        var guestGroup = Panel("GuestPanel", authorization.transform, false);
        var guestPanel = guestGroup.gameObject.AddComponent<AuthorizeAsGuestPanel>();
        Set(guestPanel, "_canvasGroup", guestGroup);
        Set(guestPanel, "_firstNameInput", Field("FirstName", guestGroup.transform, -650, 100));
        Set(guestPanel, "_lastNameInput", Field("LastName", guestGroup.transform, -650, 30));
        NewButton("GuestSubmit", guestGroup.transform, -650, -60, "Enter", guestPanel.OnSubmitClick);
        NewButton("Back", guestGroup.transform, -650, -130, "Back", guestPanel.OnBackClick);
        // Assigned only after both sub-panels exist, because these fields hold their behaviours;
        // _rememberToogle must match the declared spelling or Set throws.
        Set(authorizationPanel, "_loginInput", login);
        Set(authorizationPanel, "_passwordInput", password);
        Set(authorizationPanel, "_rememberToogle", remember);
        Set(authorizationPanel, "_registrationPanel", registrationPanel);
        Set(authorizationPanel, "_authorizeAsGuestPanel", guestPanel);

        // Main menu: tabs, links and the three pages.
        var mainMenu = Panel("MainMenu", canvas.transform, false);
        var tabs = Node("Tabs", mainMenu.transform, 0, 480, 1200, 60);
        tabs.AddComponent<TabGroup>();
        var eventsTab = NewToggle("EventsTab", tabs.transform, -300, 0, "Events");
        var avatarsTab = NewToggle("AvatarsTab", tabs.transform, 0, 0, "Avatars");
        var settingsTab = NewToggle("SettingsTab", tabs.transform, 300, 0, "Settings");
        settingsTab._tooltip = Tooltip(settingsTab.transform, "Language, sound, graphics and controls");
        foreach (var tab in new[] { eventsTab, avatarsTab, settingsTab })
        {
            tab.toggleByColor = true;
            tab.onColor = Color.white;
            tab.offColor = new Color(0.6f, 0.6f, 0.8f);
        }
        // Each link button gets no parameterless listener (onClick is null); instead it gets one
        // persistent call that passes true to its ApplicationBehaviour handler. For i 0, 1 and 2
        // the buttons stack at x -800 and y 400, 340 and 280.
        var links = new (string name, UnityAction<bool> call)[] { ("CreateYourSpace", app.OnCreateYourSpaceClick), ("Faq", app.OnFaqClick), ("Support", app.OnSupportClick) };
        for (int i = 0; i < links.Length; i++)
            UnityEventTools.AddBoolPersistentListener(NewButton(links[i].name, mainMenu.transform, -800, 400 - 60 * i, links[i].name, null).onClick, links[i].call, true);
        // No listener is added here; the exit window section below wires it to show that window.
        var exitButton = NewButton("Exit", mainMenu.transform, 800, 480, "Exit", null);

        var events = Page("Events", mainMenu.transform).AddComponent<SelectEventPageBehaviour>();
        var rows = Node("Rows", events.transform, 0, 50, 1500, 700);
        rows.AddComponent<VerticalLayoutGroup>().spacing = 5;
        // This is a legacy UI InputField, not TMP, with an Image added first as its background;
        // the component itself is added inside the Set call below.
        var inviteCode = Node("InviteCode", events.transform, -200, -400, 400, 50);
        inviteCode.AddComponent<Image>();
        var refresh = NewButton("Refresh", events.transform, 150, -400, "Refresh", events.OnRefreshExhibitionListClick);
        Set(events, "_exhibitionsRowsContainer", rows.transform);
        Set(events, "_rowPrefab", RowPrefab(prefabs.transform));
        Set(events, "_exhibitionInviteInput", inviteCode.AddComponent<InputField>());

        var avatarsPage = Page("Avatars", mainMenu.transform);
        avatarsPage.AddComponent<ToggleGroup>();
        var avatars = avatarsPage.AddComponent<SelectAvatarPageBehaviour>();
        // Avatar preview root, outside the canvas and inactive when created.
        var avatarScene = new GameObject("AvatarScene");
        avatarScene.SetActive(false);
        var scene = avatarScene.AddComponent<Avatar3DSceneBehaviour>();
        var male = NewToggle("Male", avatarsPage.transform, -600, 350, "Male");
        var female = NewToggle("Female", avatarsPage.transform, -430, 350, "Female");
        // Both gender toggles share one pair of sprites and switch sprites instead of colours.
        var on = NewSprite("GenderOn");
        var off = NewSprite("GenderOff");
        foreach (var gender in new[] { male, female })
        {
            gender.toggleBySprite = true;
            gender.onStateSprite = on;
            gender.offStateSprite = off;
        }
        // Writing m_IsOn directly bypasses the isOn property, so onValueChanged does not fire and
        // the scene's gender handlers are not called for this starting state.
        Set(male, "m_IsOn", true);
        // These are dynamic persistent listeners: each change passes the toggle's new bool value
        // to the handler.
        UnityEventTools.AddPersistentListener(male.onValueChanged, scene.OnSetMaleGender);
        UnityEventTools.AddPersistentListener(female.onValueChanged, scene.OnSetFemaleGender);
        NewButton("Previous", avatarsPage.transform, -400, 0, "<", scene.PreviousAvatar);
        NewButton("Next", avatarsPage.transform, 400, 0, ">", scene.NextAvatar);
        NewButton("SubmitAvatar", avatarsPage.transform, 0, -350, "Choose", scene.OnSubmitAvatarClick);
        var createCustom = NewButton("CreateCustomAvatar", avatarsPage.transform, 500, -350, "Create custom avatar", avatars.OnCreateCustomAvatar);
        var refreshAvatars = NewButton("RefreshAvatars", avatarsPage.transform, 500, -280, "Refresh", avatars.OnRefreshButtonClick);
        refreshAvatars.gameObject.SetActive(false);
        Set(avatars, "_avatarSelectScene", scene);
        Set(avatars, "_createCustomAvatarButton", createCustom.gameObject);
        Set(avatars, "_refreshButton", refreshAvatars.gameObject);
        // The men's list has three entries and the women's two; each list mixes model paths built
        // from Models with bare names that have no prefix.
        Set(scene, "_menAvatars", new List<string> { Models + "bundled-man.glb", Models + "man-1.glb", "DummyMan" });
        Set(scene, "_womenAvatars", new List<string> { Models + "woman-1.glb", "DummyWoman" });
        var zeroPoint = new GameObject("ZeroPoint");
        zeroPoint.transform.SetParent(avatarScene.transform, false);
        Set(scene, "_zeroPoint", zeroPoint.transform);
        Set(scene, "_maleToggle", male);
        Set(scene, "_femaleToggle", female);
        // Connects the scene's OnAvatarSubmit event to the page, so a submitted avatar reaches
        // OnAvatarChanged.
        UnityEventTools.AddPersistentListener(scene.OnAvatarSubmit, avatars.OnAvatarChanged);

        var settingsPage = Page("Settings", mainMenu.transform);
        settingsPage.AddComponent<ToggleGroup>();
        var window = settingsPage.AddComponent<SettingsWindow>();
        // The SettingsPageBehaviour reference is not kept; the tab wiring below fetches it again
        // with GetComponent.
        Set(settingsPage.AddComponent<SettingsPageBehaviour>(), "_window", window);
        var sections = new (string name, UnityAction<bool> call)[] { ("Common", window.OnCommonTabValueChanged), ("Audio", window.OnAudioTabValueChanged), ("Graphic", window.OnGraphicTabValueChanged), ("Controls", window.OnControlsTabValueChanged) };
        var panels = new GameObject[sections.Length];
        // For i 0 to 3 the toggles sit at x -600, -400, -200 and 0. All four panels share one
        // rectangle, and only panel 0 (Common) starts active, with its toggle set on through
        // m_IsOn without firing a listener.
        for (int i = 0; i < sections.Length; i++)
        {
            var toggle = NewToggle(sections[i].name, settingsPage.transform, -600 + 200 * i, 350, sections[i].name);
            UnityEventTools.AddPersistentListener(toggle.onValueChanged, sections[i].call);
            panels[i] = Node(sections[i].name + "Panel", settingsPage.transform, 0, -50, 1200, 600);
            panels[i].SetActive(i == 0);
            if (i == 0) Set(toggle, "m_IsOn", true);
        }
        // panels follows the order of sections, so reordering sections means changing these four
        // indices too.
        Set(window, "_commonTab", panels[0]);
        Set(window, "_audioTab", panels[1]);
        Set(window, "_graphicTab", panels[2]);
        Set(window, "_controlsTab", panels[3]);
        // Language options come from I2 Localization's LocalizationManager; the quality dropdown
        // gets an empty list, so nothing is added to it.
        Set(window, "_languageDropdown", Dropdown("Language", panels[0].transform, 200, LocalizationManager.GetAllLanguages()));
        Set(window, "_audioInputDropdown", Dropdown("AudioInput", panels[1].transform, 200, new List<string> { "Default" }));
        Set(window, "_audioOutputDropdown", Dropdown("AudioOutput", panels[1].transform, 130, new List<string> { "Default" }));
        Set(window, "_enviromentSoundVolumeSlider", NewSlider("Volume", panels[1].transform, 60, 0f, 1f));
        Set(window, "_graphicQualityDropdown", Dropdown("Quality", panels[2].transform, 200, new List<string>()));
        Set(window, "_mouseHorizontalSensivitySlider", NewSlider("MouseHorizontal", panels[3].transform, 200, 0.1f, 5f));
        Set(window, "_mouseVerticalSensivitySlider", NewSlider("MouseVertical", panels[3].transform, 130, 0.1f, 5f));
        // The cast on events makes the tuple's second element a Component, so the avatar and
        // settings behaviours fit in the same array type.
        foreach (var (toggle, page) in new[] { (eventsTab, (Component)events), (avatarsTab, avatars), (settingsTab, settingsPage.GetComponent<SettingsPageBehaviour>()) })
            Set(toggle.gameObject.AddComponent<ToggleActivatableTab>(), "_content", page);

        // Exit window and alerts.
        var exitWindow = Node("ExitWindow", canvas.transform, 0, 0, 600, 300);
        exitWindow.AddComponent<Image>();
        var exit = exitWindow.AddComponent<ExitWindow>();
        Set(exit, "_isQuit", true);
        Label("Text", exitWindow.transform, 0, 60, "Exit the launcher?");
        NewButton("OK", exitWindow.transform, -120, -80, "OK", exit.OnOKButtonClick);
        var cancel = NewButton("Cancel", exitWindow.transform, 120, -80, "Cancel", exit.OnCancelButtonClick);
        // Cancel carries two persistent calls, run in the order added: OnCancelButtonClick, then
        // SetActive(false). The Exit button's call passes true to show the window.
        UnityEventTools.AddBoolPersistentListener(cancel.onClick, exitWindow.SetActive, false);
        UnityEventTools.AddBoolPersistentListener(exitButton.onClick, exitWindow.SetActive, true);
        // Hidden only after its children are built; in this scene, only the Exit button's call
        // shows it.
        exitWindow.SetActive(false);

        // The alert panel starts hidden; Yes and No get no listener here, and the bottom menu that
        // holds them starts inactive.
        var allertGroup = Panel("Allert", canvas.transform, false);
        var allert = allertGroup.gameObject.AddComponent<AllertWindow>();
        var bottomMenu = Node("BottomMenu", allertGroup.transform, 0, -100, 600, 80);
        Set(allert, "_canvas", allertGroup);
        Set(allert, "_textField", Label("Text", allertGroup.transform, 0, 50, ""));
        Set(allert, "_bottomMenu", bottomMenu);
        Set(allert, "_yesButton", NewButton("Yes", bottomMenu.transform, -120, 0, "Yes", null));
        Set(allert, "_noButton", NewButton("No", bottomMenu.transform, 120, 0, "No", null));
        bottomMenu.SetActive(false);
        NewButton("Close", allertGroup.transform, 0, -200, "Close", allert.CloseWindow);

        // Sort order 100 draws this canvas over the main canvas at 0. Its shade and spinner both
        // ignore raycasts, so even when enabled it lets pointer input through to the canvas
        // beneath. The Canvas component starts disabled.
        var awaiter = NewCanvas("Awaiter", 100);
        var shade = awaiter.AddComponent<Image>();
        shade.color = new Color(0, 0, 0, 0.5f);
        shade.raycastTarget = false;
        awaiter.GetComponent<Canvas>().enabled = false;
        Node("Spinner", awaiter.transform, 0, 0, 100, 100).AddComponent<ImageRotator>();
        // The spinner is the awaiter's only child, so GetChild(0) is that node; its Image is read
        // back here rather than added.
        var spinner = awaiter.transform.GetChild(0).GetComponent<Image>();
        spinner.sprite = NewSprite("Spinner");
        spinner.raycastTarget = false;

        Set(ui, "_authorization", authorization);
        Set(ui, "_mainMenu", mainMenu);
        Set(ui, "_allert", allert);
        Set(ui, "_awaitWindow", awaiter.GetComponent<Canvas>());
        Set(ui, "_eventsTabToggle", eventsTab);
        Set(ui, "_avatarsTabToggle", avatarsTab);
        Set(app, "_ui", ui);
        Set(app, "_cloudProvider", cloud);
        Set(app, "_isDevVersion", isDevVersion);
    }

    /// <summary>
    /// Builds one exhibition row and returns its ExhibitionView with both marks wired. The Private
    /// and Demo marks share position x 300 and both start hidden.
    /// </summary>
    static ExhibitionView RowPrefab(Transform parent)
    {
        var row = Node("Row", parent, 0, 0, 1500, 80);
        var view = row.AddComponent<ExhibitionView>();
        Set(view, "_nameField", Label("Name", row.transform, -300, 15, ""));
        Set(view, "_descriptionField", Label("Description", row.transform, -300, -20, ""));
        Set(view, "_exhibitionImage", Node("Image", row.transform, -680, 0, 100, 70).AddComponent<Image>());
        var invitationOnly = Label("InvitationOnly", row.transform, 300, 0, "Private").gameObject;
        var demo = Label("Demo", row.transform, 300, 0, "Demo").gameObject;
        invitationOnly.SetActive(false);
        demo.SetActive(false);
        Set(view, "_invitationOnlyMark", invitationOnly);
        Set(view, "_demoMark", demo);
        NewButton("Enter", row.transform, 600, 0, "Enter", view.OnEnterClick);
        return view;
    }

    /// <summary>
    /// Searches the target's type and then each base type with DeclaredOnly, because a private
    /// field declared on a base class is not returned when the derived type is queried. The first
    /// type that declares the field wins. If no type declares it, MissingFieldException names the
    /// runtime type and the field. A value of the wrong type makes SetValue throw instead.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return; }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>
    /// Parents the node with worldPositionStays false, then offsets its pivot from its anchors and
    /// sets its size. For example, (0, 480, 1200, 60) gives a 1200 by 60 strip centred 480 units
    /// up.
    /// </summary>
    static GameObject Node(string name, Transform parent, float x, float y, float width, float height)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var rect = (RectTransform)go.transform;
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(width, height);
        return go;
    }

    /// <summary>
    /// Overlay root with a scaler and a raycaster; a higher sortingOrder draws on top.
    /// </summary>
    static GameObject NewCanvas(string name, int sortingOrder)
    {
        var go = new GameObject(name);
        var canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;
        go.AddComponent<CanvasScaler>();
        go.AddComponent<GraphicRaycaster>();
        return go;
    }

    /// <summary>
    /// A full-screen 1920 by 1080 node with an Image background; visibility goes through the
    /// returned CanvasGroup.
    /// </summary>
    static CanvasGroup Panel(string name, Transform parent, bool shown)
    {
        var go = Node(name, parent, 0, 0, 1920, 1080);
        go.AddComponent<Image>();
        var group = go.AddComponent<CanvasGroup>();
        group.SetActive(shown);
        return group;
    }

    /// <summary>
    /// Centred 40 units down at 900 high, the page spans y -490 to 410, below the tab strip whose
    /// 60-unit height spans 450 to 510.
    /// </summary>
    static GameObject Page(string name, Transform parent)
    {
        var go = Node(name, parent, 0, -40, 1600, 900);
        go.AddComponent<CanvasGroup>().SetActive(false);
        return go;
    }

    /// <summary>
    /// A fixed 400 by 40 TMP text; with raycastTarget off, pointer hits fall through to the graphic
    /// beneath, such as a button's Image.
    /// </summary>
    static TextMeshProUGUI Label(string name, Transform parent, float x, float y, string text)
    {
        var label = Node(name, parent, x, y, 400, 40).AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.raycastTarget = false;
        return label;
    }

    static GameObject Tooltip(Transform parent, string text)
    {
        var tooltip = Label("Tooltip", parent, 0, 60, text).gameObject;
        tooltip.SetActive(false);
        return tooltip;
    }

    static TMP_InputField Field(string name, Transform parent, float x, float y)
    {
        var go = Node(name, parent, x, y, 400, 50);
        go.AddComponent<Image>();
        return go.AddComponent<TMP_InputField>();
    }

    /// <summary>
    /// A non-null onClick becomes a persistent listener. Null leaves the event empty for the caller
    /// to wire, as with the link, Exit, Yes and No buttons.
    /// </summary>
    static LanrolinButton NewButton(string name, Transform parent, float x, float y, string text, UnityAction onClick)
    {
        var go = Node(name, parent, x, y, 280, 50);
        var button = go.AddComponent<LanrolinButton>();
        button.targetGraphic = go.AddComponent<Image>();
        Label("Label", go.transform, 0, 0, text);
        if (onClick != null) UnityEventTools.AddPersistentListener(button.onClick, onClick);
        return button;
    }

    /// <summary>
    /// No listener is added here, so callers wire onValueChanged and any starting on-state
    /// themselves.
    /// </summary>
    static LanrolinToggle NewToggle(string name, Transform parent, float x, float y, string text)
    {
        var go = Node(name, parent, x, y, 160, 50);
        var toggle = go.AddComponent<LanrolinToggle>();
        toggle.targetGraphic = go.AddComponent<Image>();
        Label("Label", go.transform, 0, 0, text);
        return toggle;
    }

    static TMP_Dropdown Dropdown(string name, Transform parent, float y, List<string> options)
    {
        var go = Node(name, parent, 0, y, 400, 50);
        go.AddComponent<Image>();
        var dropdown = go.AddComponent<TMP_Dropdown>();
        // AddOptions appends the entries in list order after any existing options.
        dropdown.AddOptions(options);
        return dropdown;
    }

    static Slider NewSlider(string name, Transform parent, float y, float min, float max)
    {
        var go = Node(name, parent, 0, y, 400, 30);
        go.AddComponent<Image>();
        var slider = go.AddComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        return slider;
    }

    static Sprite NewSprite(string name)
    {
        // A 1 by 1 RGBA32 texture without mipmaps, covering the whole rect with a centre pivot at
        // 100 pixels per unit; sprites made here differ only by name.
        var sprite = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
        sprite.name = name;
        return sprite;
    }
}
