/*
 * Drives the login form. Start refills login and password from PlayerPrefs only when the remember
 * flag and both keys are stored. OnSubmitClick saves or deletes those keys according to the
 * toggle, awaits the cloud provider's TryAuthorization, then either calls
 * ApplicationBehaviour.OnAuthorizationSucces or shows an alert with the returned error. The other
 * handlers open the registration or guest panels or the editor link.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AuthorizationPanel : MonoBehaviour
{
    [SerializeField] TMP_InputField _loginInput;
    [SerializeField] TMP_InputField _passwordInput;
    [SerializeField] Toggle _rememberToogle;
    [SerializeField] RegistrationPanel _registrationPanel;
    [SerializeField] AuthorizeAsGuestPanel _authorizeAsGuestPanel;

    public void Start()
    {
         // The login is restored before the password check, so a stored login with no stored
         // password fills the login field and leaves the toggle off.
         if (PlayerPrefs.HasKey("LanrolinRemember"))
            {
                if (PlayerPrefs.HasKey("LanrolinKeyA"))
                {
                    _loginInput.text = PlayerPrefs.GetString("LanrolinKeyA");
                }
                else
                {
                    return;
                }
        
        
                if (PlayerPrefs.HasKey("LanrolinKeyB"))
                {
                    _passwordInput.text = PlayerPrefs.GetString("LanrolinKeyB");
                }
                else
                {
                    return;
                }
        
                _rememberToogle.SetIsOnWithoutNotify(true);
                return;
            }
    }

    public void OnRegisterClick()
    {
        _registrationPanel.SetActive(true);
    }

    public void OnEnterAsGuestClick()
    {
        _authorizeAsGuestPanel.SetActive(true);
    }

     public void OnForgotPasswordClick()
    {
        Application.OpenURL(ApplicationBehaviour.EDITOR_LINK);
    }

    public async void OnSubmitClick()
    {
        // Either field empty makes the click do nothing, with no alert.
        if (string.IsNullOrEmpty(_loginInput.text) || string.IsNullOrEmpty(_passwordInput.text))
        {
            return;
        }

        ApplicationBehaviour.EnterAsGuest = false;
        ApplicationBehaviour.Instance.UI.SetActiveAwaiterWindow(true);

        // The keys are written or removed before authorization runs, so they change even when the
        // login attempt fails.
        if (_rememberToogle.isOn)
        {
            PlayerPrefs.SetInt("LanrolinRemember", 1);
            PlayerPrefs.SetString("LanrolinKeyA", _loginInput.text);
            PlayerPrefs.SetString("LanrolinKeyB", _passwordInput.text);
            PlayerPrefs.Save();
        }
        else
        {
            PlayerPrefs.DeleteKey("LanrolinRemember");
            PlayerPrefs.DeleteKey("LanrolinKeyA");
            PlayerPrefs.DeleteKey("LanrolinKeyB");
            PlayerPrefs.Save(); //do it here cos close app no call OnApplicationQuit()
        }

        (bool authSucces, string errorMessage) = await ApplicationBehaviour.Instance.CloudProvider.TryAuthorization(_loginInput.text, _passwordInput.text);
        // Hidden before the branch, so the window closes on both success and failure.
        ApplicationBehaviour.Instance.UI.SetActiveAwaiterWindow(false);

        if (authSucces)
        {
            ApplicationBehaviour.Instance.OnAuthorizationSucces();
        }
        else
        {
            ApplicationBehaviour.Instance.UI.Allert.ShowAllert($"Authorization error. \n Please try again. \n Error: {errorMessage}", 0);
        }
    }
}
