/*
 * Shows a message in the window's text field, and also logs it as an error when it is not empty.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ErrorWindow : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _messageField;
    [SerializeField]
    private Button _buttonOK;

    public void Initialize(string message)
    {
        _messageField.text = message;

        if (!string.IsNullOrEmpty(message))
        {
            Debug.LogError(message);
        }
    }
}
