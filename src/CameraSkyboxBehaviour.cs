/*
 * Turns the skybox material's _Rotation by one unit per second, wrapping to 0 after 360.
 */
using UnityEngine;

public class CameraSkyboxBehaviour : MonoBehaviour
{
    [SerializeField]
    private Material _skyBoxMaterial;

    private float _rotation = 0;

    private void Update()
    {
        _rotation += Time.deltaTime;

        if(_rotation > 360)
        {
            _rotation = 0;
        }

        _skyBoxMaterial.SetFloat("_Rotation", _rotation);
    }
}
