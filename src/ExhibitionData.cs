/*
 * Holds one exhibition read from JSON; with opt-in serialization only the fields marked
 * JsonProperty are read or written. FillAdditionalData merges detail fields from a second instance
 * and then downloads the image.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[JsonObject(MemberSerialization.OptIn)]
public class ExhibitionData
{
    [JsonProperty("id")]
    int _id;

    [JsonProperty("name")]
    string _name;

    [JsonProperty("type")]
    int _type;

    [JsonProperty("description")]
    string _description;

    [JsonProperty("locations")]
    List<int> _exhibitionLocations;

    [JsonProperty("current_user_access_level")]
    int _localUserAccessRole;

    [JsonProperty("img_url")]
    string _img_url;

    public int Id => _id;

    public string Name => _name;

    public string Description => _description;

    public ImageResource ExhibitionImage { get; private set; }

    /// <summary>
    /// Integer codes are cast directly, so a value with no matching enum member passes through
    /// unchanged.
    /// </summary>
    public ExhibitionType ExhibitionType => (ExhibitionType)_type;

    public ExhibitionAccessRole LocalUserExhibitionAccessRole => (ExhibitionAccessRole)_localUserAccessRole;

    public async Task FillAdditionalData(ExhibitionData data)
    {
        _exhibitionLocations = data._exhibitionLocations;
        _localUserAccessRole = data._localUserAccessRole;
        _img_url = data._img_url;

        await LoadImage();
    }

    public async Task LoadImage()
    {
        // Without a URL, ExhibitionImage keeps its previous value; a load failure throws out of
        // this method and out of FillAdditionalData.
        if (!string.IsNullOrEmpty(_img_url))
        {
            ExhibitionImage = new ImageResource();
            ExhibitionImage.Initialize(_img_url);

            await ExhibitionImage.Load();
        }
    }

    public void SetId(int id)
    {
        _id = id;
    }
}
