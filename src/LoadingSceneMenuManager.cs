/*
 * Drives the loading scene's windows: main menu, loading overlay, error panel and the exhibition
 * list container. On first use, OpenMainWindow runs one-time setup through InitializeMenu, then
 * hides the overlay and shows the top menu with the exhibitions tab on. The refresh handler guards
 * itself with _refreshing while it clears the list.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingSceneMenuManager : MonoBehaviour
{
    [SerializeField]
    private LoadingSceneBehaviour _sceneBehaviour;
    [SerializeField]
    private RectTransform _exhibitionsRowsContainer;
    [SerializeField]
    private ExhibitionView _rowPrefab;
    [SerializeField]
    private Avatar3DSceneBehaviour _avatarSelectScene;
    [SerializeField]
    private GameObject _topMenu;
    [SerializeField]
    private GameObject _loadingCanvas;
    [SerializeField]
    private GameObject _errorCanvas;
    [SerializeField]
    private TMP_Text _errorTextField;
    [SerializeField]
    private AllertWindow _allertWindow;
    [SerializeField]
    private LanrolinToggle _exhibitionsToggle;
    [SerializeField]
    private InputField _exhibitionInviteInput;


    /// <summary>
    /// Set by InitializeMenu, so OpenMainWindow sets up the menu only once.
    /// </summary>
    private bool _isInitialized = false;
    private bool _isAvatarsLoaded = false;
    private bool _refreshing = false;

    public void OnAvatarEditorClick(bool open = true)
	{
        if (!open)
        {
            return;
        }

        // Shows the loading overlay while avatars are not marked as loaded.
        if (!_isAvatarsLoaded)
        {
            _loadingCanvas.SetActive(true);
        }
	}

    public void OnRefreshExhibitionLiastClick()
    {
        if (_refreshing)
        {
            return;
        }

        // The flag stops a second refresh from starting while one is running.
        _refreshing = true;

        _loadingCanvas.SetActive(true);

        ExhibitionData newExhibition = null;

        _exhibitionInviteInput.text = string.Empty;

        RebuildExhibitionList();
        _loadingCanvas.SetActive(false);

        _refreshing = false;

        if (newExhibition != null)
        {
            _allertWindow.ShowQuestion("New event:\n" + newExhibition.Name + " \n Do you want enter now?", () => { }, () => { _allertWindow.CloseWindow(); });
        }
    }

    /// <summary>
    /// Destroy takes effect only at frame end, so DetachChildren empties the container at once and
    /// childCount reads 0 right afterward.
    /// </summary>
    private void RebuildExhibitionList()
    { 
        for (int i = 0; i < _exhibitionsRowsContainer.childCount; i++)
        {
            Destroy(_exhibitionsRowsContainer.GetChild(i).gameObject);
        }

        _exhibitionsRowsContainer.DetachChildren();
    }

    public void OpenMainWindow(bool open = true)
    {
        if (!open)
        {
            return;
        }

        if (!_isInitialized)
        {
            InitializeMenu();
        }

        _loadingCanvas.SetActive(false);
        _topMenu.SetActive(true);
        _exhibitionsToggle.isOn = true;
    }

    public void OnCreateCustomAvatar()
    {
        Application.OpenURL("https://avatar-editor.example"); 
    }

    public void ShowError(string errorText)
    {
        _errorTextField.text = string.IsNullOrEmpty(errorText) ? "Some error was happened. Please try again." : errorText;

        _errorCanvas.SetActive(true);
    }

    private void InitializeMenu()
    {
        RebuildExhibitionList();
        _isInitialized = true;
    }
}
