/*
 * Spins the transform every frame at per-axis rates, and can ease those rates from start values to
 * end values when lerping is on. The spin uses unscaled time, so it keeps going when the time
 * scale is zero.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour
{
    [Header("Rotation Interpolation")]
    [SerializeField] private bool _lerpRotation = false;

    [SerializeField][Range(-360, 360)] private float _rotX = 0;
    [SerializeField][Range(-360, 360)] private float _rotY = 0;
    [SerializeField][Range(-360, 360)] private float _rotZ = 0;


    [SerializeField] private float startRotX, startRotY, startRotZ;
    [SerializeField] private float endRotX, endRotY, endRotZ;
    [SerializeField] private float _lerpTime = 16.5f;


    /// <summary>
    /// Each time the object is enabled, the rates reset to their start values, so the easing runs
    /// again.
    /// </summary>
    void OnEnable() => Init_LerpValues();
    void Update() => Handle_Rotation();


    public void Init_LerpValues()
    {
        if (!_lerpRotation) { return; }

        _rotX = startRotX;
        _rotY = startRotY;
        _rotZ = startRotZ;
    }

    public void Alter_RotationValues(Vector3 _rot)
    {
        _rotX = _rot.x;
        _rotY = _rot.y;
        _rotZ = _rot.z;
    }

    private void Handle_Rotation()
    {
        if (_lerpRotation)
        {
            // The easing uses scaled deltaTime, so with a time scale of zero the rates stop
            // changing but the spin continues at its current rate.
            _rotX = Mathf.Lerp(_rotX, endRotX, _lerpTime * Time.deltaTime);
            _rotY = Mathf.Lerp(_rotY, endRotY, _lerpTime * Time.deltaTime);
            _rotZ = Mathf.Lerp(_rotZ, endRotZ, _lerpTime * Time.deltaTime);
        }

        // Each rate is multiplied by 25.5 to give degrees per second. A _rotY of 10 spins at 255°
        // per second.
        transform.Rotate(
            _rotX * 25.5f * Time.unscaledDeltaTime,
            _rotY * 25.5f * Time.unscaledDeltaTime,
            _rotZ * 25.5f * Time.unscaledDeltaTime
        );
    }
}
