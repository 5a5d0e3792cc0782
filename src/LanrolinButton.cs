/*
 * Button that logs hover enter, hover exit and clicks through DiagnosticLogger, and shows its
 * tooltip object while the pointer is over it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LanrolinButton : Button, ITooltipHolder
{
    public GameObject _tooltip;

    public bool _needShowTooltip = true;

    public GameObject Tooltip => _tooltip;

    public bool playSoundOnEvents = true;

    public override void OnPointerEnter(PointerEventData eventData)
    {
        DiagnosticLogger.Log("BTN_HOVER", "ENTER " + name + " pos=" + eventData.position + " tooltip=" + (_tooltip != null ? _tooltip.name : "null"));
        // The base handler runs first, so the normal highlight transition still happens; the
        // tooltip changes only when _needShowTooltip is true and a tooltip is assigned.
        base.OnPointerEnter(eventData);

        if (_needShowTooltip && _tooltip != null)
        {
            _tooltip.SetActive(true);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        DiagnosticLogger.Log("BTN_HOVER", "EXIT " + name);
        base.OnPointerExit(eventData);

        if (_needShowTooltip && _tooltip != null)
        {
            _tooltip.SetActive(false);
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        DiagnosticLogger.Log("BTN_CLICK", name + " pos=" + eventData.position);
        // The log entry is written before the base handler invokes the onClick listeners.
        base.OnPointerClick(eventData);
    }
}
