/*
 * Extension that sets a GameObject's layer and, recursively, the layer of every descendant.
 */
using UnityEngine;

public static class LanrolinHelpExstensions
{
    public static void SetLayerRecursively(this GameObject obj, int layer)
    {
        obj.layer = layer;

        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }
}
