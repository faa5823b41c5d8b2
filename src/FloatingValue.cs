/*
 * Animates a floating value popup. On enable, it sets the LerpScale target, schedules the end of
 * the circular motion and may flip the circling direction. Each frame the popup drifts upward and
 * circles while a countdown runs. Once Disable_SineRotation fires, the LerpScale target becomes
 * zero on x.
 */
using TMPro;
using UnityEngine;

public class FloatingValue : MonoBehaviour
{
    [SerializeField] float _sineRotationRadius = 2.5f;
    [SerializeField] float _sineRotationTimer = 0.85f;
    [SerializeField] float _sineRotationSpeed = 0.95f;

    [Header("Float Value Gradients")]
    public TMP_ColorGradient[] _floatGradients = new TMP_ColorGradient[3];

    bool _disableSineRotation = false;
    float _currentSineRotationSpeed;

    void Disable_SineRotation() => _disableSineRotation = true;

    private void OnEnable()
    {
        _disableSineRotation = false;
        _currentSineRotationSpeed = _sineRotationSpeed;
        Invoke("Disable_SineRotation", _sineRotationTimer);

        GetComponent<LerpScale>().setScale = Vector3.one * 3.5f;
        // The integer Random.Range excludes its upper bound, so this returns −1 or 0. The radius
        // is negated in place, so its sign carries over and may toggle across re-enables.
        int _hitCritRandomizer = Random.Range(-1, 1);

        if (_hitCritRandomizer < 0)
        {
            _sineRotationRadius *= -1;
        }
        else if (_hitCritRandomizer >= 0)
        {
            _sineRotationRadius *= 1;
        }
    }

    private void Update()
    {
        Handle_SineRotation();

        if (_disableSineRotation)
        {
            GetComponent<LerpScale>().setScale = new Vector3(0, 12.5f, 12.5f);
        }

        transform.Translate(Vector3.up * 3.5f * Time.deltaTime);
    }

    void Handle_SineRotation()
    {
        // Used as a countdown in seconds that starts at _sineRotationSpeed. With the default 0.95,
        // circling lasts about 0.95 s.
        if (_currentSineRotationSpeed > 0f)
        {
            _currentSineRotationSpeed -= Time.deltaTime;
        }
        else return;

        // Adds a per-frame offset scaled by deltaTime whose direction rotates with Time.time, so
        // the popup traces a small loop.
        transform.position = new Vector3(
            _sineRotationRadius * Mathf.Cos(Time.time * this._sineRotationSpeed) * Time.deltaTime + transform.position.x, 
            _sineRotationRadius * Mathf.Sin(Time.time * this._sineRotationSpeed) * Time.deltaTime + transform.position.y, 
            transform.position.z);
    }
}
