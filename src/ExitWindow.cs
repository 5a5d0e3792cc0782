/*
 * Quits the application on OK only when the serialized _isQuit flag is set.
 */
using UnityEngine;

public class ExitWindow : MonoBehaviour
{
    [SerializeField] bool _isQuit;

    public void OnOKButtonClick()
    {
        if (_isQuit)
        {
            Application.Quit();
        }
    }

    public void OnCancelButtonClick()
    {

    }
}
