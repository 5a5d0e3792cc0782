/*
 * Switches between the authorization screen and the main menu, exposes the alert window, and shows
 * or hides the wait overlay by enabling its Canvas. Opening the main menu also turns on the toggle
 * of either the events tab or the avatars tab, so that tab is the one selected.
 */
using UnityEngine;

public class UIController : MonoBehaviour
{
    [SerializeField] private CanvasGroup _authorization;
    [SerializeField] private CanvasGroup _mainMenu;
    [SerializeField] private AllertWindow _allert;
    [SerializeField] private Canvas _awaitWindow;

    [SerializeField] private LanrolinToggle _eventsTabToggle;
    [SerializeField] private LanrolinToggle _avatarsTabToggle;

    public AllertWindow Allert => _allert;


    public void SetActiveAwaiterWindow(bool value) => _awaitWindow.enabled = value;

    public void OpenAuthorization()
    {
        _mainMenu.SetActive(false);
        _authorization.SetActive(true);
    }

    public void OpenMainMenu(bool avatarsActivateFirst = false)
    {
        _authorization.SetActive(false);
        _mainMenu.SetActive(true);
        if (avatarsActivateFirst)
        {
            _avatarsTabToggle.isOn = true;
        }
        else
        {
            _eventsTabToggle.isOn = true;
        }
    }
}
