/*
 * Static user settings, kept as JSON in settings.json inside the parent of the application's
 * current directory. The static constructor reads that file if it exists; otherwise it writes the
 * defaults and marks a first launch. Every property setter stores its value and rewrites the file
 * at once, and the language and volume setters also take effect immediately. Of the loaded values,
 * ApplyLoadedSettings applies only the language.
 */
using Newtonsoft.Json;
using System.IO;

public static class UserSettings
{
    /// <summary>
    /// Set in the static constructor, which needs ApplicationBehaviour.Instance to exist on the
    /// first use of this class.
    /// </summary>
    private static string _settingsPath;

    public static bool IsFirstLaunch { get; private set; }

    private static string _language = "English";
    public static string Language
    {
        set
        {
            if (I2.Loc.LocalizationManager.HasLanguage(value))
            {
                I2.Loc.LocalizationManager.CurrentLanguage = value;
                _language = value;
                OnSettingChanged();
            }
            else
            {
                // An unknown language throws and leaves the old value and the file unchanged.
                throw new System.Exception("Try set incorrect language " + value);
            }
        }
        get { return _language; }
    }

    private static float _enviromentVolume = 1f;
    public static float EnviromentVolume
    {
        set
        {
            // AudioListener.volume is the global master volume, so this scales all game audio.
            UnityEngine.AudioListener.volume = value;
            _enviromentVolume = value;
            OnSettingChanged();
        }
        get
        {
            return _enviromentVolume;
        }
    }
    private static float _mouseHorizontalSensivity = 1f;
    public static float MouseHorizontalSensivity
    {
        set
        {
            _mouseHorizontalSensivity = value;
            OnSettingChanged();
        }
        get
        {
            return _mouseHorizontalSensivity;
        }
    }
    private static float _mouseVerticalSensivity = 1f;
    public static float MouseVerticalSensivity
    {
        set
        {
            _mouseVerticalSensivity = value;
            OnSettingChanged();
        }
        get
        {
            return _mouseVerticalSensivity;
        }
    }

    private static string _graphicQuality = "High";
    public static string GraphicQuality
    {
        set
        {
            _graphicQuality = value;
            OnSettingChanged();
        }
        get
        {
            return _graphicQuality;
        }
    }

    static UserSettings()
    {
        _settingsPath = Path.Combine(ApplicationBehaviour.Instance.CurrentDirectory.Parent.FullName, "settings.json");
        if (File.Exists(_settingsPath))
        {
            IsFirstLaunch = false;
            DeserializeSettings();
        }
        else
        {
            IsFirstLaunch = true;
            SerializeSettings();
        }
    }

    /// <summary>
    /// Rereads the file; with autoApply, only the language is applied, and the other loaded values
    /// just replace the fields.
    /// </summary>
    public static void LoadSettings(bool autoApply)
    {
        DeserializeSettings();
        if (autoApply)
        {
            ApplyLoadedSettings();
        }
    }

    public static void ApplyLoadedSettings()
    {
        // A saved language missing from the localization set is skipped silently here, unlike the
        // Language setter, which throws.
        if (I2.Loc.LocalizationManager.HasLanguage(_language))
        {
            I2.Loc.LocalizationManager.CurrentLanguage = _language;
        }
    }

    private static void DeserializeSettings()
    {
        string jsonContent = File.ReadAllText(_settingsPath);
        // A key missing from the file leaves its field at the type default, for example 0 volume
        // or a null language, which overrides the field initializers.
        SettingsHolder data = JsonConvert.DeserializeObject<SettingsHolder>(jsonContent);

        _language = data.language;
        _enviromentVolume = data.audio_enviroment_volume;
        _graphicQuality = data.graphic_quality;
        _mouseHorizontalSensivity = data.mouse_sensivity_horizontal;
        _mouseVerticalSensivity = data.mouse_sensivity_vertical;
    }

    /// <summary>
    /// File.WriteAllText replaces the file or creates it if missing; the folder must already exist.
    /// </summary>
    private static void SerializeSettings()
    {
        SettingsHolder data = new SettingsHolder()
        {
            language = _language,
            audio_enviroment_volume = _enviromentVolume,
            graphic_quality = _graphicQuality,
            mouse_sensivity_horizontal = _mouseHorizontalSensivity,
            mouse_sensivity_vertical = _mouseVerticalSensivity
        };
        string content = JsonConvert.SerializeObject(data);
        File.WriteAllText(_settingsPath, content);
    }

    private static void OnSettingChanged()
    {
        SerializeSettings();
    }
}
