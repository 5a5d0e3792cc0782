// The launcher's jobs, each run as a user runs it: the start's install folder, the console, the stand-in server.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Each test starts its own server and its own launcher process, and drives the launcher only
/// through console commands and what it prints.
/// </summary>
public class LauncherTests
{
    /// <summary>
    /// Prefix of the avatar model addresses the server hands out, as they appear in avatar lists.
    /// </summary>
    const string Models = "https://models.expohall.example/avatars/";
    /// <summary>
    /// An entry with this prefix is on screen while work is in progress, so tests wait for it to
    /// disappear before checking results.
    /// </summary>
    const string Ready = "Awaiter:";

    [Fact]
    public void Start_registers_the_protocol_once_reads_version_conf_and_shows_the_sign_in_screen()
    {
        using var server = new Server();
        using var launcher = new Launcher(server);
        var screen = launcher.Screen();
        foreach (var name in new[] { "Login", "Password", "Remember", "Submit", "Register", "Guest", "ForgotPassword" })
            Assert.Contains("Canvas/Authorization/" + name + ":", screen);
        // The first start registers the virtualdemocenter link scheme with the quoted install
        // path.
        launcher.WaitOutput("LanrolinProtocolRegistrator virtualdemocenter \"" + launcher.Install);
        Assert.Contains("LAUNCHER_AWAKE | version=2.6.0", launcher.Log);
        // The first start writes settings.json, which the Launcher constructor deleted.
        Assert.True(File.Exists(launcher.Settings));

        // version.conf is read on each start, so the next start logs the new version.
        File.WriteAllText(Path.Combine(launcher.Install, "Launcher", "version.conf"), "3.1.4\n");
        launcher.Start();
        Assert.Contains("LAUNCHER_AWAKE | version=3.1.4", launcher.Log);
        // Start clears the output, so this checks only the second run: the scheme is not
        // registered again.
        Assert.DoesNotContain("LanrolinProtocolRegistrator", launcher.Output);
    }

    [Fact]
    public void Dev_build_uses_the_develop_links_and_shows_the_installer_version()
    {
        using var server = new Server();
        using var launcher = new Launcher(server, "--dev");
        // The dev build registers a separate scheme name ending in dev.
        launcher.WaitOutput("LanrolinProtocolRegistrator virtualdemocenterdev ");
        // The dev label shows the develop host and the installer version.
        launcher.Until("DevLabel: \"DEV LAUNCHER | develop.expohall.example | v2.7.0-dev\"");
        launcher.Send("click ForgotPassword");
        // Forgot password opens the develop site in the dev build.
        launcher.WaitOutput("OpenURL https://develop.expohall.example");
    }

    [Fact]
    public void Sign_in_loads_the_events_in_batches_and_opens_the_avatars_tab_on_the_first_launch()
    {
        using var server = new Server();
        using var launcher = new Launcher(server);
        // Without a password, Submit starts no loading and the server issues no token.
        launcher.Send("type Login visitor@expo.example", "click Submit");
        Assert.DoesNotContain(Ready, launcher.Screen());
        Assert.Empty(server.Store.Tokens);

        launcher.Send("type Authorization/Password wrong", "click Submit");
        // A wrong password shows the server's message; the alert must be closed before the next
        // try.
        launcher.Until("Error: Invalid username or password");
        launcher.Send("click Allert/Close", "type Authorization/Password exhibition2026", "click Submit");
        // While loading, the progress label counts single-digit steps out of 7 and the Awaiter
        // entry is present.
        launcher.Until(s => Regex.IsMatch(s, @"ProgressLabel: ""Loading: \d/7\.\.\.""") && s.Contains(Ready));
        var screen = launcher.Until(s => s.Contains("MainMenu/Tabs") && !s.Contains(Ready));
        // On the first launch the Avatars tab is selected.
        Assert.Contains("AvatarsTab: toggle on", screen);
        Assert.DoesNotContain("Canvas/Authorization", screen);
        Assert.Contains("AUTH_SUCCESS | user=Anna", launcher.Log);
    }

    [Fact]
    public void Sign_in_without_an_answer_from_the_server_says_so()
    {
        // Not in a using block: the server is disposed right after the launcher has started, so
        // sign-in gets no answer.
        var server = new Server();
        using var launcher = new Launcher(server);
        server.Dispose();
        launcher.Send("type Login visitor@expo.example", "type Authorization/Password exhibition2026", "click Submit");
        launcher.Until("Error: No responce from the server");
    }

    [Fact]
    public void Remember_me_fills_the_fields_at_the_next_start_and_a_profile_with_an_avatar_opens_the_events_tab()
    {
        using var server = new Server();
        using var launcher = new Launcher(server);
        // With avatar data already on the profile, sign-in opens the Events tab instead of
        // Avatars.
        server.Visitor.AvatarData = "DummyMan";
        launcher.Send("click Remember");
        launcher.SignIn();
        // Restart; Start has already waited for the sign-in screen, so its output is read
        // directly.
        launcher.Start();
        var screen = launcher.Output;
        Assert.Contains("Login: [visitor@expo.example]", screen);
        Assert.Contains("Password: [exhibition2026]", screen);
        Assert.Contains("Remember: toggle on", screen);

        // Clicking Remember turns the option off before this sign-in.
        launcher.Send("click Remember", "click Submit");
        Assert.Contains("EventsTab: toggle on", launcher.Until(s => s.Contains("MainMenu/Tabs") && !s.Contains(Ready)));
        // With Remember off, the password is no longer found in the user's prefs.json.
        Assert.DoesNotContain("exhibition2026", File.ReadAllText(Path.Combine(launcher.User, "prefs.json")));
        launcher.Start();
        // After the restart the login field is empty.
        Assert.Contains("Authorization/Login: []", launcher.Screen());
    }

    [Fact]
    public void Register_sends_only_complete_forms_closes_on_success_and_shows_a_taken_email()
    {
        using var server = new Server();
        using var launcher = new Launcher(server);
        launcher.Send("click Register");
        launcher.Until("Registration/Email: []");
        // A short password keeps the form from being sent: no loading appears and the server has
        // no such account.
        launcher.Send("type Email olga@expo.example", "type Registration/Password short", "type Registration/FirstName Olga", "click RegistrationSubmit");
        Assert.DoesNotContain(Ready, launcher.Screen());
        Assert.Null(server.Store.Find("olga@expo.example"));

        launcher.Send("type Registration/Password longenough", "click RegistrationSubmit");
        // A complete form is sent, the registration form closes and the server stores the new
        // account with its first name.
        launcher.Until(s => !s.Contains("Registration/Email") && !s.Contains(Ready));
        Assert.Equal("Olga", server.Store.Find("olga@expo.example").FirstName);

        launcher.Send("click Register");
        launcher.Until("Registration/Email: []");
        launcher.Send("type Email visitor@expo.example", "type Registration/Password longenough", "type Registration/FirstName Anna", "click RegistrationSubmit");
        // An e-mail already registered makes the server's answer show in an alert.
        launcher.Until("Allert/Text: \"A user with this e-mail already exists\"");
    }

    [Fact]
    public void Guest_needs_a_first_name_and_gets_no_custom_avatar_button()
    {
        using var server = new Server();
        using var launcher = new Launcher(server);
        // An empty first name keeps the guest form open and no token is issued.
        launcher.Send("click Guest", "click GuestSubmit");
        Assert.Contains("GuestPanel/FirstName: []", launcher.Screen());
        Assert.Empty(server.Store.Tokens);

        launcher.Send("type GuestPanel/FirstName Ivan", "click GuestSubmit");
        // A guest lands on the avatar list without the custom avatar button and is stored as a
        // guest account.
        var screen = launcher.Until(s => s.Contains("avatars RootM") && !s.Contains(Ready));
        Assert.DoesNotContain("CreateCustomAvatar", screen);
        Assert.Contains(server.Store.Accounts, a => a.Guest && a.FirstName == "Ivan");
        // GuestSubmit is reached by a normal click, so no forced click is logged, unlike Submit in
        // the last test.
        Assert.DoesNotContain("BTN_FORCE", launcher.Log);
    }

    [Fact]
    public void Events_list_shows_a_row_per_event_sorted_by_type_then_id_with_images_and_marks()
    {
        using var server = new Server();
        using var launcher = new Launcher(server);
        launcher.SignIn();
        launcher.Send("click EventsTab");
        // Waiting for row 7 means all seven rows are built.
        var screen = launcher.Until("Row(Clone)#7/Name");
        var names = Regex.Matches(screen, @"Row\(Clone\)#\d/Name: ""(.*)""").Select(m => m.Groups[1].Value);
        // The order follows the events' type and id, not their names.
        Assert.Equal(new[] { "Tech Expo 2026", "Art Fair", "Medical Forum", "Auto Show", "Book Week", "Demo Hall", "Startup Night" }, names);
        Assert.Contains("Row(Clone)#1/Description: \"Hardware, software and robotics from forty exhibitors.\"", screen);
        // Row 1 shows its downloaded 64 × 48 picture, row 2 a plain red colour.
        Assert.Contains("Row(Clone)#1/Image: sprite 64x48", screen);
        Assert.Contains("Row(Clone)#2/Image: colour RGBA(1.000, 0.000, 0.000, 1.000)", screen);
        // Row 6 has a Demo mark, row 5 none, and no row is marked invitation-only.
        Assert.Contains("Row(Clone)#6/Demo: \"Demo\"", screen);
        Assert.DoesNotContain("Row(Clone)#5/Demo", screen);
        Assert.DoesNotContain("InvitationOnly", screen);

        // An event without an image URL, and one whose image fails to load, leave the list usable.
        server.Store.NoImageUrl = "";
        server.Store.Events.Single(e => e.Name == "Auto Show").Image = "missing.png";
        launcher.Send("click Refresh");
        // The list is rebuilt after the refresh; the wait ends once row 1 is back and nothing is
        // loading.
        screen = launcher.Until(s => s.Contains("Row(Clone)#1/Name") && !s.Contains(Ready));
        Assert.Contains("Row(Clone)#2/Image: colour RGBA(1.000, 0.000, 0.000, 1.000)", screen);
    }

    [Fact]
    public void Invite_code_redeems_the_event_rebuilds_the_list_and_asks_to_enter()
    {
        using var server = new Server();
        using var launcher = new Launcher(server);
        launcher.SignIn();
        launcher.Send("click EventsTab", "type InviteCode WRONG", "click Refresh");
        // A wrong code is answered with an alert and adds nothing.
        launcher.Until(s => s.Contains("Allert/Text: \"Invalid invite code\"") && !s.Contains(Ready));

        launcher.Send("click Allert/Close", "type InviteCode PARTNER8", "click Refresh");
        var screen = launcher.Until("Do you want enter now?");
        // A valid code adds the event, names it in the alert, clears the input and asks whether to
        // enter now.
        Assert.Contains("Allert/Text: \"New event:\nPartners Day", screen);
        Assert.Contains("Events/InviteCode: []", screen);
        Assert.Contains("Row(Clone)#6/Name: \"Partners Day\"", screen);
        // The redeemed event appears at row 6 marked Private.
        Assert.Contains("Row(Clone)#6/InvitationOnly: \"Private\"", screen);
        // No closes the question without entering.
        launcher.Send("click No");
        launcher.Until(s => !s.Contains("Allert/"));

        launcher.Send("type InviteCode BOARD9", "click Refresh");
        launcher.Until("Do you want enter now?");
        launcher.Send("click Yes");
        // Yes enters at once: the client is started for exhibition 9, the event of the second
        // code.
        launcher.WaitOutput("-exhibitionID 9");
    }

    [Fact]
    public void Event_link_opens_its_event_after_sign_in_and_an_unknown_hash_alerts()
    {
        using var server = new Server();
        // The link is passed on the command line; this launcher is disposed before the second one
        // starts on the same server.
        using (var launcher = new Launcher(server, "--url=virtualdemocenter://event=a1b2c3"))
        {
            launcher.SignIn();
            launcher.Send("click EventsTab");
            // After sign-in, opening the Events tab starts the client for the event the link's
            // hash names, here exhibition 8.
            launcher.WaitOutput("VirtualDemocenterClient -token");
            Assert.Contains("-exhibitionID 8", launcher.Output);
            // The linked event also joins the list at row 6.
            Assert.Contains("Row(Clone)#6/Name: \"Partners Day\"", launcher.Until(s => !s.Contains(Ready)));
        }
        using var unknown = new Launcher(server, "--url=virtualdemocenter://event=zzz");
        unknown.SignIn();
        unknown.Send("click EventsTab");
        // An unknown hash shows an alert instead of starting the client.
        unknown.Until("Allert/Text: \"Event link is not valid\"");
    }

    [Fact]
    public void Entering_an_event_runs_the_client_with_the_token_and_reloads_the_settings_afterwards()
    {
        using var server = new Server();
        using var launcher = new Launcher(server);
        launcher.SignIn();
        launcher.Send("click EventsTab");
        launcher.Until("Row(Clone)#3/Enter");
        // The settings file is changed on disk while the launcher runs, before entering.
        File.WriteAllText(launcher.Settings, File.ReadAllText(launcher.Settings).Replace("English", "Russian"));
        launcher.Send("click Row(Clone)#3/Enter");
        // Sign-in issued exactly one token, and the client is started with it and the event's id
        // 4.
        var token = server.Store.Tokens.Single().Key;
        launcher.WaitOutput("VirtualDemocenterClient -token " + token + " -exhibitionID 4");
        // After the client ends, the launcher reads the settings again and shows the changed
        // language; the log records exit code 0.
        launcher.Until(s => s.Contains("(language Russian)") && !s.Contains(Ready));
        Assert.Contains("LAUNCH_CLIENT | exited with code=0", launcher.Log);
    }

    [Fact]
    public void Avatar_choice_moves_the_selection_and_submit_saves_it()
    {
        using var server = new Server();
        using var launcher = new Launcher(server);
        var screen = launcher.SignIn();
        // Brackets mark the selected avatar; the men's list is shown first with its first entry
        // selected.
        Assert.Contains($"avatars RootM: [{Models}bundled-man.glb], DummyMan, {Models}man-1.glb", screen);
        Assert.Contains("Male: toggle on; sprite GenderOn", screen);
        // Selected tabs show the toggle on; unselected ones are tinted with this colour.
        Assert.Contains("EventsTab: toggle off; colour RGBA(0.600, 0.600, 0.800, 1.000)", screen);
        // Previous at the first entry leaves the selection there.
        launcher.Send("click Previous");
        Assert.Contains($"[{Models}bundled-man.glb]", launcher.Screen());
        launcher.Send("click Next");
        launcher.Until("[DummyMan]");
        // The console's wait command leaves half a second between the clicks.
        launcher.Send("wait 0.5", "click Next");
        launcher.Until($"[{Models}man-1.glb]");
        // Next at the last entry keeps the selection on it.
        launcher.Send("wait 0.5", "click Next", "wait 0.5");
        Assert.Contains($"[{Models}man-1.glb]", launcher.Screen());

        launcher.Send("click Female");
        // Switching gender shows the women's list with its own selection.
        screen = launcher.Until($"avatars RootW: [DummyWoman], {Models}woman-1.glb");
        Assert.Contains("Female: toggle on; sprite GenderOn", screen);
        Assert.Contains("Male: toggle off; sprite GenderOff", screen);
        // Submitting saves the chosen avatar to the profile and moves to the Events tab.
        launcher.Send("click SubmitAvatar");
        Assert.Contains("AvatarsTab: toggle off; colour RGBA(0.600, 0.600, 0.800, 1.000)", launcher.Until("EventsTab: toggle on"));
        Assert.Equal("DummyWoman", server.Visitor.AvatarData);
        launcher.Send("click AvatarsTab");
        // Returning to the tab shows the saved choice without loading anything.
        Assert.DoesNotContain(Ready, launcher.Until("avatars RootW: [DummyWoman]"));
    }

    [Fact]
    public void Custom_avatar_opens_the_editor_and_refresh_loads_the_new_one()
    {
        using var server = new Server();
        // A custom avatar address is on the profile before the launcher starts.
        server.Visitor.AvatarData = Models + "custom-2.glb";
        using var launcher = new Launcher(server);
        // The custom avatar appears selected in the women's list.
        Assert.Contains($"[{Models}custom-2.glb]", launcher.SignIn().Split('\n').Single(l => l.StartsWith("avatars RootW")));
        launcher.Send("click Male", "click SubmitAvatar");
        launcher.Until("EventsTab: toggle on");
        // The custom avatar button opens the profile's avatar page and swaps in a RefreshAvatars
        // button.
        launcher.Send("click AvatarsTab", "click CreateCustomAvatar");
        launcher.WaitOutput("OpenURL https://virtual.expohall.example/profile/avatar/");
        launcher.Until("Avatars/RefreshAvatars: button");
        server.Visitor.AvatarData = Models + "custom-1.glb";
        // Refresh fetches the profile again, shows the new custom avatar, keeps the other entries
        // and puts the create button back.
        launcher.Send("click RefreshAvatars");
        var screen = launcher.Until(s => s.Contains($"[{Models}custom-1.glb]") && !s.Contains(Ready));
        Assert.Contains("DummyMan", screen);
        Assert.Contains("Avatars/CreateCustomAvatar: button", screen);
        Assert.DoesNotContain("RefreshAvatars", screen);
    }

    [Fact]
    public void Settings_rewrite_the_file_at_each_change_and_come_back_at_the_next_start()
    {
        using var server = new Server();
        using var launcher = new Launcher(server);
        launcher.SignIn();
        // Console commands here: select picks a dropdown entry, click switches panel, slide moves
        // a slider.
        launcher.Send("click SettingsTab", "select Language Russian", "click Audio", "slide Volume 0.4");
        // Each panel replaces the previous one, so the common panel is gone once the audio panel
        // shows.
        var screen = launcher.Until("AudioPanel/Volume: slider 0.4");
        Assert.DoesNotContain("CommonPanel", screen);
        launcher.Send("click Graphic", "select Quality Ultra", "click Controls", "slide MouseHorizontal 2.5", "slide MouseVertical 0.5");
        launcher.Until("MouseVertical: slider 0.5");
        // After the last change the file holds every setting as compact JSON in this key order.
        Assert.Equal("{\"language\":\"Russian\",\"audio_enviroment_volume\":0.4,\"graphic_quality\":\"Ultra\",\"mouse_sensivity_horizontal\":2.5,\"mouse_sensivity_vertical\":0.5}",
            File.ReadAllText(launcher.Settings));

        launcher.Start();
        // The saved language shows before sign-in at the next start.
        Assert.Contains("(language Russian)", launcher.Screen());
        launcher.SignIn();
        launcher.Send("click SettingsTab");
        // The dropdowns come back with the saved values.
        Assert.Contains("CommonPanel/Language: dropdown Russian", launcher.Until("Settings/Common"));
        launcher.Send("click Graphic");
        launcher.Until("GraphicPanel/Quality: dropdown Ultra");
    }

    [Fact]
    public void Links_open_their_addresses()
    {
        using var server = new Server();
        using var launcher = new Launcher(server);
        launcher.Send("click ForgotPassword");
        // The trailing newline makes the match exact, so a longer address on the same line does
        // not count.
        launcher.WaitOutput("OpenURL https://virtual.expohall.example\n");
        launcher.SignIn();
        launcher.Send("click CreateYourSpace", "click Faq", "click Support");
        launcher.WaitOutput("OpenURL https://t.me/expohall_community");
        Assert.Contains("OpenURL https://faq.expohall.example/topic", launcher.Output);
        // Two of the clicks open the same main address, and the others open their own.
        Assert.Equal(2, Regex.Matches(launcher.Output, "OpenURL https://virtual.expohall.example\n").Count);
    }

    [Fact]
    public void Exit_window_cancels_and_quits()
    {
        using var server = new Server();
        using var launcher = new Launcher(server);
        launcher.SignIn();
        launcher.Send("click Exit");
        launcher.Until("ExitWindow/OK");
        launcher.Send("click ExitWindow/Cancel");
        // Cancel closes the exit window and the launcher keeps running.
        launcher.Until(s => !s.Contains("ExitWindow"));
        launcher.Send("click Exit", "click ExitWindow/OK");
        // OK ends the process within ten seconds.
        Assert.True(launcher.Exited);
    }

    [Fact]
    public void Buttons_show_tooltips_log_hover_and_click_and_Submit_is_reached_without_a_raycast()
    {
        using var server = new Server();
        using var launcher = new Launcher(server);
        launcher.Send("hover Guest");
        // Hovering Guest shows its tooltip; hovering Register removes it.
        launcher.Until("Guest/Tooltip: \"Enter without an account\"");
        launcher.Send("hover Register");
        launcher.Until(s => !s.Contains("Tooltip"));
        launcher.Send("click Register", "click Registration/Cancel", "hover Submit");
        launcher.Until(s => !s.Contains("Registration/"));
        // Hover enter and exit and clicks are written to the log by button name.
        Assert.Contains("BTN_HOVER | ENTER Guest", launcher.Log);
        Assert.Contains("BTN_HOVER | EXIT Guest", launcher.Log);
        Assert.Contains("BTN_CLICK | Register", launcher.Log);
        Assert.Contains("BTN_HOVER | ENTER Submit", launcher.Log);

        launcher.Send("type Login visitor@expo.example", "type Authorization/Password wrong", "click Submit");
        launcher.Until("Error: Invalid username or password");
        // Submit's click is logged exactly once as a forced onClick, and never as a normal click.
        Assert.Single(Regex.Matches(launcher.Log, "BTN_FORCE \\| Forced Submit.onClick"));
        Assert.DoesNotContain("BTN_CLICK | Submit", launcher.Log);
    }
}
