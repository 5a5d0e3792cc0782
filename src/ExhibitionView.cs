/*
 * Fills one exhibition card from ExhibitionData: name, description, image and a mark for private
 * or demo events. The data and the select callback are stored so OnEnterClick can hand that
 * exhibition back when Enter is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ExhibitionView : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _nameField;
    [SerializeField]
    private TextMeshProUGUI _descriptionField;
    [SerializeField]
    private Image _exhibitionImage;
    [SerializeField]
    private GameObject _invitationOnlyMark;
    [SerializeField]
    private GameObject _demoMark;

    private ExhibitionData _info;
    private System.Action<ExhibitionData> _onExhibitionSelect;

    public async void Initialize(ExhibitionData info, System.Action<ExhibitionData> onExhibitionSelect)
    {
        _info = info;
        _onExhibitionSelect = onExhibitionSelect;

        _nameField.text = info.Name;
        _descriptionField.text = info.Description;

        // A missing URI, or one equal to the address OnCreateCustomAvatar opens, shows a plain red
        // image instead of loading one.
        if (info.ExhibitionImage?.URI == "https://avatar-editor.example" || string.IsNullOrEmpty(info.ExhibitionImage?.URI))
        {
            _exhibitionImage.sprite = null;
            _exhibitionImage.color = Color.red;
        }
        else 
        {
            // The sprite is set only after the await completes; a result that is not a Sprite
            // leaves it null.
            _exhibitionImage.sprite = await info.ExhibitionImage.GetPlayable() as Sprite;
        }


        switch (info.ExhibitionType)
        {
            case ExhibitionType.Private:
                {
                    _invitationOnlyMark.SetActive(true);
                    break;
                }
            case ExhibitionType.Demo:
                {
                    _demoMark.SetActive(true);
                    break;
                }
            case ExhibitionType.NONE:
            case ExhibitionType.Public:
                {
                    break;
                }
            // Any unlisted type throws, after the text and image have already been set.
            default:
                throw new System.Exception("Unexpected exhibition type while create exhibition card");
        }
    }

    public void OnEnterClick()
    {
        _onExhibitionSelect?.Invoke(_info);
    }
}
