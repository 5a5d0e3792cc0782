/*
 * Unity component exposing a SetActiveWindow(bool) method for UI events or scripts to call.
 */
using UnityEngine;

public class SimpleWindow : MonoBehaviour
{
    public void SetActiveWindow(bool value)
    {

    }
}
