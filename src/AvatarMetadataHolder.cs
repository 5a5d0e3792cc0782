/*
 * Component that attaches a single public URL string to its game object.
 */
using UnityEngine;

public class AvatarMetadataHolder : MonoBehaviour
{
    public string URL;
}
