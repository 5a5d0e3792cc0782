/*
 * Binds the settings controls to UserSettings. LoadSettings pushes the stored language,
 * environment volume, graphics quality and mouse sensitivities into the dropdowns and sliders. It
 * then subscribes listeners that write each change by the user back to UserSettings. The tab
 * toggle handlers only show or hide their tab's panel. Each setup step removes old listeners
 * first, so LoadSettings can run repeatedly without stacking handlers.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsWindow : MonoBehaviour
{
    [Header("COMMON")]
    [SerializeField]
    private GameObject _commonTab;

    [SerializeField]
    private TMP_Dropdown _languageDropdown;

    [Header("AUDIO")]
    [SerializeField]
    private GameObject _audioTab;

    [SerializeField]
    private TMP_Dropdown _audioInputDropdown;

    [SerializeField]
    private TMP_Dropdown _audioOutputDropdown;

    [SerializeField]
    private Slider _enviromentSoundVolumeSlider;

    [Header("GRAPHIC")]
    [SerializeField]
    private GameObject _graphicTab;

    [SerializeField]
    private TMP_Dropdown _graphicQualityDropdown;

    [Header("CONTROLS")]
    [SerializeField]
    private GameObject _controlsTab;

    [SerializeField]
    private Slider _mouseVerticalSensivitySlider;

    [SerializeField]
    private Slider _mouseHorizontalSensivitySlider;

    public void LoadSettings()
    {
        InitCommonSettingsWindow();
        InitAudioSettingsWindow();
        InitGraphicSettingsWindow();
        InitControlsSettingsWindow();
    }

    public void OnCommonTabValueChanged(bool opened)
    => _commonTab.SetActive(opened);

    public void OnAudioTabValueChanged(bool opened)
    => _audioTab.SetActive(opened);

    public void OnGraphicTabValueChanged(bool opened)
    => _graphicTab.SetActive(opened);

    public void OnControlsTabValueChanged(bool opened)
    => _controlsTab.SetActive(opened);

    private void InitCommonSettingsWindow()
    {
        // Listeners are cleared before the stored value is assigned, so setting the dropdown does
        // not write it back, and the new listener is added afterwards.
        _languageDropdown.onValueChanged.RemoveAllListeners();

        // The index is found by matching option text to the stored language string, so option
        // labels must equal the values UserSettings stores.
        var languageOption = _languageDropdown.options.Find(o => o.text == UserSettings.Language);
        var languageOptionIndex = _languageDropdown.options.IndexOf(languageOption);
        _languageDropdown.value = languageOptionIndex;
        _languageDropdown.onValueChanged.AddListener((languageNum) =>
        {
            UserSettings.Language = _languageDropdown.options[languageNum].text;
        });
    }

    private void InitAudioSettingsWindow()
    {
        // Here the value is set before old listeners are removed, so a listener left from an
        // earlier load runs once with the stored volume.
        _enviromentSoundVolumeSlider.value = UserSettings.EnviromentVolume;
        _enviromentSoundVolumeSlider.onValueChanged.RemoveAllListeners();
        _enviromentSoundVolumeSlider.onValueChanged.AddListener((v) =>
        {
            UserSettings.EnviromentVolume = v;
        });
    }

    private void InitGraphicSettingsWindow()
    {
        // Options are rebuilt from the project's quality level names on every load, so dropdown
        // indices line up with QualitySettings.names and the listener can map an index straight
        // back to a name.
        _graphicQualityDropdown.ClearOptions();
        _graphicQualityDropdown.AddOptions(QualitySettings.names.ToList());

        _graphicQualityDropdown.onValueChanged.RemoveAllListeners();
        // The stored quality is a level name, not an index. For example, names Low, Medium, High
        // and a stored "Medium" select index 1.
        _graphicQualityDropdown.value = QualitySettings.names.ToList().IndexOf(UserSettings.GraphicQuality);
        _graphicQualityDropdown.onValueChanged.AddListener((qualityIndex) =>
        {
            UserSettings.GraphicQuality = QualitySettings.names[qualityIndex];
        });
    }

    private void InitControlsSettingsWindow()
    {
        // Same order as the language dropdown: clear listeners, set the stored value, then
        // subscribe, so loading does not echo values back into UserSettings.
        _mouseHorizontalSensivitySlider.onValueChanged.RemoveAllListeners();
        _mouseHorizontalSensivitySlider.value = UserSettings.MouseHorizontalSensivity;
        _mouseHorizontalSensivitySlider.onValueChanged.AddListener((h) =>
        {
            UserSettings.MouseHorizontalSensivity = h;
        });

        _mouseVerticalSensivitySlider.onValueChanged.RemoveAllListeners();
        _mouseVerticalSensivitySlider.value = UserSettings.MouseVerticalSensivity;
        _mouseVerticalSensivitySlider.onValueChanged.AddListener((v) =>
        {
            UserSettings.MouseVerticalSensivity = v;
        });
    }
}
