/*
 * Base tab page, shown and hidden through its required CanvasGroup. The group is fetched in Start,
 * so a page can't be activated before Start has run.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public abstract class TabContent : MonoBehaviour
{
    private CanvasGroup _canvas;

    protected virtual void Start()
    {
        _canvas = GetComponent<CanvasGroup>();
    }

    public virtual void Activate()
    {
        _canvas.SetActive(true);
    }

    public virtual void Deactivate()
    {
        _canvas.SetActive(false);
    }
}
