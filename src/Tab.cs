/*
 * A tab that owns a content panel. Activating it first tells its group, which deactivates the
 * previously active tab, and then shows its own content.
 */
using UnityEngine;

public class Tab : MonoBehaviour
{
    [SerializeField] private TabContent _content;

    private TabGroup _tabGroup;

    public void SetGroup(TabGroup tabGroup)
    {
        _tabGroup = tabGroup;
    }

    public virtual void Deactivate()
    {
        _content.Deactivate();
    }

    public virtual void Activate()
    {
        if (_tabGroup != null)
        {
            _tabGroup.OnTabActivated(this);
        }
        _content.Activate();
    }
}
