/*
 * Contract for anything that exposes a tooltip GameObject through one read-only property.
 */
using UnityEngine;

public interface ITooltipHolder
{
    GameObject Tooltip { get; }
}
