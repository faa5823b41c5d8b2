using UnityEngine;

/// <summary>
/// Fog density for the camera it sits on: swapped into the global fog while that camera renders,
/// and the previous density is put back afterwards.
/// </summary>
public class CameraFogDensity : MonoBehaviour
{
    public float fogDensity = 0.03f;
    private float _previousFogDensity;

    private void OnPreRender()
    {
        _previousFogDensity = RenderSettings.fogDensity;
        RenderSettings.fogDensity = fogDensity;
    }

    private void OnPostRender()
    {
        RenderSettings.fogDensity = _previousFogDensity;
    }
}
