/*
 * Shows or hides a CanvasGroup by switching full opacity, raycast blocking and interactivity
 * together.
 */
using UnityEngine;

public static class CanvasGroupExtensions
{
    public static void SetActive(this CanvasGroup group, bool value)
    {
        group.alpha = value ? 1 : 0;
        group.blocksRaycasts = value;
        group.interactable = value;
    }
}
