/*
 * Runs a full-screen load transition made of a canvas fade, a separate camera showing particle
 * effects, and a physics cursor the player can push while loading. Init_LoadScreen fades the
 * canvas in, switches to the effects after 0.45 seconds and unlocks the cursor after 1.25 seconds.
 * Disable_LoadScreen stops it all and leaves the canvas opaque so Update fades it back out.
 */
using Mirror;
using UnityEngine;

public class LoadSceneManager : MonoBehaviour
{
    public static LoadSceneManager _current { get; private set; }

    [Header("Load Scene Management")]
    [SerializeField] private Camera _renderLoadSceneCamera = null;
    [SerializeField] private ParticleSystem _loadSwirlEffect = null;
    [SerializeField] private ParticleSystem _loadIcoEffect = null;
    [SerializeField] private ParticleSystem _loadCursorEffect = null;
    [SerializeField] private Rigidbody _loadCursorRb = null;
    [SerializeField] private float _loadCursorSpeed = 35.65f;
    [SerializeField] private CanvasGroup _fadeGroup = null;
    [Header("Fade In / Out")]
    public bool _isLoadingScreen = false;
    private bool _canControlCursor = false;
    private bool _fadeIn = false;

    private void Awake()
    {
        // The last instance to wake becomes the shared reference.
        _current = this;
        _fadeGroup.alpha = 0f;
        Disable_LoadScreen();
    }

    private void Update()
    {
        // Whenever no network client is active the loading flag is cleared, which starts the
        // fade-out and pins the cursor.
        if (!NetworkClient.active)
        {
            _isLoadingScreen = false;
        }
        Handle_FadeEffect();
    }
    private void FixedUpdate()
    {
        if (_isLoadingScreen)
        {
            if (_canControlCursor)
            {
                Vector3 _force = new Vector3(InputControlManager.current.horiz_input, InputControlManager.current.vert_input, 0) * _loadCursorSpeed;
                _loadCursorRb.AddForce(_force);
            }
        }
        else
        {
            // Outside loading, the cursor is held at a fixed spot with no velocity and made
            // kinematic, ready for the next load.
            _loadCursorRb.position = new Vector3(0, 0, 8.75f);
            _loadCursorRb.velocity = Vector3.zero;
        }
        _loadCursorRb.isKinematic = !_isLoadingScreen;
    }
    private void Handle_FadeEffect()
    {
        if (!_isLoadingScreen)
        {
            _fadeGroup.alpha -= 3.65f * Time.deltaTime;
        }

        // At 3.65 per second a full fade takes about 0.27 seconds, so the fade-in completes before
        // LoadScreen_Effect resets it after 0.45 seconds.
        if (_fadeIn)
        {
            _fadeGroup.alpha += 3.65f * Time.deltaTime;
        }
    }


    /*   LOAD SCENE FUNCTION  */
    public void Init_LoadScreen()
    {
        _fadeIn = true;
        _isLoadingScreen = true;
        Invoke("LoadScreen_Effect", 0.45f);
        Invoke("AllowCursorMove", 1.25f);
    }
    private void LoadScreen_Effect()
    {
        _fadeIn = false;
        _fadeGroup.alpha = 0f;
        _renderLoadSceneCamera.enabled = true;
        _loadSwirlEffect.Play();
        _loadCursorEffect.Play();
        _loadIcoEffect.Play();
        _loadCursorRb.velocity = Vector3.zero;
    }
    private void AllowCursorMove()
    {
        _canControlCursor = true;
    }
    public void Disable_LoadScreen()
    {
        // Pending effect and cursor calls from Init_LoadScreen are dropped with the fade-in.
        CancelInvoke();
        _fadeIn = false;
        _loadSwirlEffect.Stop();
        _loadCursorEffect.Stop();
        _loadIcoEffect.Stop();
        _renderLoadSceneCamera.enabled = false;
        _isLoadingScreen = false;
        _canControlCursor = false;
        // Starting opaque lets Handle_FadeEffect fade the canvas out again.
        _fadeGroup.alpha = 1f;
    }
    /*   LOAD SCENE FUNCTION  */
}
