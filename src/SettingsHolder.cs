/// <summary>
/// Plain data shape of the settings JSON file that UserSettings reads and writes.
/// </summary>
public class SettingsHolder
{
	public string language;
	public float audio_enviroment_volume;
	public string graphic_quality;
	public float mouse_sensivity_horizontal;
	public float mouse_sensivity_vertical;
}
