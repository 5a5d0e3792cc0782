/*
 * Spins the attached Image clockwise about its local Z axis at 45 degrees per second, independent
 * of frame rate.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageRotator : MonoBehaviour
{
    Image _targetImage;

    private void Start()
    {
        _targetImage = GetComponent<Image>();
    }

    void Update()
    {
        _targetImage.transform.Rotate(new Vector3(0, 0, -45) * Time.deltaTime, Space.Self);
    }
}
