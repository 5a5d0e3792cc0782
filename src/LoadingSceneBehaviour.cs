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

    public void TryAuthorization(string login, string password)
    {
    }

    private void HandleAuthorizationResult((bool IsSusccessAuth, string ErrorMessage) result)
    {
        if (result.IsSusccessAuth)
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
    }

    public void OnAvatarChanged(string avatarUrl)
    {
        _menuManager.OpenMainWindow(true);
    }
}
