/*
 * Settings tab: on each activation the window reloads its settings before the tab becomes visible.
 */
using UnityEngine;

public class SettingsPageBehaviour : TabContent
{
    [SerializeField] private SettingsWindow _window;

    public sealed override void Activate()
    {
        _window.LoadSettings();
        base.Activate();
    }

    public sealed override void Deactivate()
    {
        base.Deactivate();
    }
}
