/*
 * Tracks the active tab among the tabs found beneath it, inactive ones included, and links them to
 * itself at Start. Each activation deactivates the previously active tab, even when it is the same
 * tab.
 */
using UnityEngine;

public class TabGroup : MonoBehaviour
{
    private Tab _activeTab;
    private Tab[] _childTabs;

    private void Start()
    {
        _childTabs = GetComponentsInChildren<Tab>(true);
        foreach (var tab in _childTabs)
        {
            tab.SetGroup(this);
        }
    }

    public void OnTabActivated(Tab tab)
    {
        if (_activeTab != null)
        {
            _activeTab.Deactivate();
        }

        _activeTab = tab;
    }
}
