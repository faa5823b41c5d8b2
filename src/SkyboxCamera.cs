/*
 * After each frame's updates, copies the main camera's rotation and sets this object's local
 * position to the camera position divided by _skyboxScale. With a scale of 100, every 100 units of
 * camera travel move it one unit.
 */
using UnityEngine;

public class SkyboxCamera : MonoBehaviour
{
    [SerializeField] private Transform _mainCamera;
    [SerializeField] private float _skyboxScale = 100.0f;

    private void LateUpdate() => Handle_SkyboxCameraParams();

    // -- Handle Update Functions
    private void Handle_SkyboxCameraParams()
    {
        if (!CameraFunction._current) return;
        
        _mainCamera = CameraFunction._current._mainCamera.transform;
        
        transform.rotation = _mainCamera.rotation;
        transform.localPosition = _mainCamera.position / _skyboxScale;
    }
}
