/*
 * A tab driven by a toggle. Turning the toggle on activates the tab, and turning it off by hand is
 * undone silently, so the tab only switches off when another tab's activation calls Deactivate.
 */
using UnityEngine;

[RequireComponent(typeof(LanrolinToggle))]
public class ToggleActivatableTab : Tab
{
    private LanrolinToggle _toggle;

    void Start()
    {
        _toggle = GetComponent<LanrolinToggle>();
        _toggle.onValueChanged.AddListener((bool active) =>
        {
            if (active)
            {
                Activate();
            }
            else
            {               
                _toggle.SetIsOnWithoutNotify(true);
            }
        });
    }

    public sealed override void Deactivate()
    {
        base.Deactivate();
        _toggle.SetIsOnWithoutNotify(false);
    }
}
