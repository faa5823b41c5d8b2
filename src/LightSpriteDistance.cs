/*
 * Scales and fades a flare sprite each frame by its distance from the camera. The camera is looked
 * up once through CameraFunction and then cached.
 */
using UnityEngine;

public class LightSpriteDistance : MonoBehaviour
{
    [SerializeField] private Transform _m_Camera = null;
    [SerializeField] private bool findMainCamera = true;
    [SerializeField] private Transform _flareSpriteTransform = null;
    [SerializeField] private SpriteRenderer _flareSpriteRenderer = null;
    [SerializeField] private float _minScale = 6.5f;
    [SerializeField] private float _maxScale = 25.5f;
    [SerializeField] private float _solidDistance = 15f;
    [SerializeField] private float _solidDistModifier = 2.5f;

    private void LateUpdate()
    {
        if (!_m_Camera)
        {
            if (findMainCamera)
            {
                if (CameraFunction._current)
                {
                    _m_Camera = CameraFunction._current._mainCamera.transform;
                }
                else
                {
                    return;
                }
            }
        }
        float _dist = Vector3.Distance(_m_Camera.position, transform.position);
        // Scale equals distance clamped to 6.5 to 25.5 with the defaults: 10 units gives scale 10,
        // and 40 gives 25.5.
        _dist = Mathf.Clamp(_dist, _minScale, _maxScale);
        float _alpha = Vector3.Distance(_m_Camera.position, transform.position);
        if (_alpha < _solidDistance)
        {
            _alpha = _solidDistance;
        }
        _flareSpriteTransform.localScale = Vector3.one * _dist;
        // Alpha is solidDistance over the distance, with the distance floored at solidDistance,
        // times the modifier. The defaults give 2.5 up close and 1.25 at 30 units, and drop below
        // 1 only past 37.5.
        _flareSpriteRenderer.color = new Color(_flareSpriteRenderer.color.r, _flareSpriteRenderer.color.g, _flareSpriteRenderer.color.b, _solidDistance / _alpha * _solidDistModifier);
    }
}
