/*
 * Collects a guest's first and last name and sends them to the cloud provider's guest
 * authorization call, showing a waiting window while the request runs. On success it hands control
 * to the application's success handler, and on failure it shows an alert with the returned error
 * text. Showing or hiding the panel clears both fields.
 */
using System;
using TMPro;
using UnityEngine;

public class AuthorizeAsGuestPanel : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup _canvasGroup;

    [SerializeField]
    private TMP_InputField _firstNameInput;

    [SerializeField]
    private TMP_InputField _lastNameInput;

    public void SetActive(bool value)
    {
        _firstNameInput.text = string.Empty;
        _lastNameInput.text = string.Empty;

        _canvasGroup.SetActive(value);
    }

    public async void OnSubmitClick()
    {
        // Only the first name is required, and an empty last name is sent as it is.
        if(string.IsNullOrEmpty(_firstNameInput.text))
            return;

        // The guest flag is set before the request is made.
        ApplicationBehaviour.EnterAsGuest = true;

        ApplicationBehaviour.Instance.UI.SetActiveAwaiterWindow(true);
        (bool, string) authorizationResult = await ApplicationBehaviour.Instance.CloudProvider
            .TryAuthorizationAsGuestPOST(
            _firstNameInput.text,
            _lastNameInput.text);
        ApplicationBehaviour.Instance.UI.SetActiveAwaiterWindow(false);

        if(authorizationResult.Item1)
        {
            ApplicationBehaviour.Instance.OnAuthorizationSucces();    
        }
        else
        {
            ApplicationBehaviour.Instance.UI
                .Allert.ShowAllert($"Authorization error. \n Please try again. \n Error: {authorizationResult.Item2}");
        }
    }

    public void OnBackClick()
    => SetActive(false);
}
