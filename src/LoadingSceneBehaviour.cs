/*
 * Routes login, avatar and exhibition actions from the loading scene. Authorization goes to the
 * cloud provider, and its result opens the main window or an error through the menu manager;
 * exhibition loading is passed to ApplicationBehaviour.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingSceneBehaviour : MonoBehaviour
{
    [SerializeField]
    private LoadingSceneMenuManager _menuManager;

    private ExhibitionData _selectedExhibitionInfo;

    void Start()
    {
    }

    public async void TryAuthorization(string login, string password)
    {
        HandleAuthorizationResult(await ApplicationBehaviour.Instance.CloudProvider.TryAuthorization(login, password));
    }

    /// <summary>
    /// A failed result passes its message, which ShowError replaces with a generic text when empty.
    /// </summary>
    private void HandleAuthorizationResult((bool IsSuccessAuth, string ErrorMessage) result)
    {
        if (result.IsSuccessAuth)
        {
            _menuManager.OpenMainWindow(true);
        }
        else
        {
            _menuManager.ShowError(result.ErrorMessage);
        }
    }

    public void OpenAvatarEditor()
    {
        _menuManager.OnAvatarEditorClick(true);
    }

    public void LoadExhibition(ExhibitionData selectedInfo)
    {
        ApplicationBehaviour.Instance.LoadExhibition(selectedInfo);
    }

    public void OnAvatarChanged(string avatarUrl)
    {
        _menuManager.OpenMainWindow(true);
    }
}
