/*
 * Registration form panel. Submitting checks the inputs and shows the shared wait overlay while
 * the cloud provider registers the user. It then closes the panel on success or shows the returned
 * message as an alert. Every open or close clears all four fields.
 */
using TMPro;
using UnityEngine;

public class RegistrationPanel : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup;

    [SerializeField] private TMP_InputField _loginInput;
    [SerializeField] private TMP_InputField _passwordInput;
    [SerializeField] private TMP_InputField _firstNameInput;
    [SerializeField] private TMP_InputField _lastNameInput;

    public void SetActive(bool value)
    {
        _loginInput.text = string.Empty;
        _passwordInput.text = string.Empty;
        _firstNameInput.text = string.Empty;
        _lastNameInput.text = string.Empty;

        _canvasGroup.SetActive(value);
    }

    public async void OnSubmitClick()
    {
        // Last name may be empty. Login, password and first name are required, and the password
        // needs at least 8 characters, so a 7-character password makes the click do nothing.
        if(string.IsNullOrEmpty(_loginInput.text) || string.IsNullOrEmpty(_passwordInput.text) || string.IsNullOrEmpty(_firstNameInput.text) || _passwordInput.text.Length < 8)
        {
            return;
        }

        ApplicationBehaviour.Instance.UI.SetActiveAwaiterWindow(true);
        var registerResult = await ApplicationBehaviour.Instance.CloudProvider.RegisterNewUser(_loginInput.text, _passwordInput.text, _firstNameInput.text, _lastNameInput.text);
        ApplicationBehaviour.Instance.UI.SetActiveAwaiterWindow(false);

        if (registerResult.Item1)
        {
            SetActive(false);
        }
        else
        {
            ApplicationBehaviour.Instance.UI.Allert.ShowAllert(registerResult.Item2);
        }
    }

    public void OnCancelClick()
    {
        SetActive(false);
    }
}
