/*
 * Changes how a model's renderers look. It eases the model toward a target scale, fades a tint
 * back to white, and sets hue, saturation, brightness, contrast and tint directly. Three renderer
 * sources are handled the same way: skinned and plain mesh arrays, optionally filled from children
 * at Start, and a list of renderers added while running. The scale and tint refreshes run every
 * frame only while their flags are set. Enable_* sets a flag, and the first active frame schedules
 * an Invoke that clears it, so each refresh lasts a fixed time. Materials are edited through each
 * renderer's materials array, which is then assigned back.
 */
using System.Collections.Generic;
using UnityEngine;

public class RenderModify : MonoBehaviour
{
    public GameObject _objModel = null;
    [Header("Render Meshes")]
    public SkinnedMeshRenderer[] _skinnedObjRenders = new SkinnedMeshRenderer[0];
    public MeshRenderer[] _objRenders = new MeshRenderer[0];
    public List<MeshRenderer> _dynamicObjRenders;
    public bool _findRendersOnStart = false;


    [Header("Scaling")]
    public float _setVisualScale = 1f;
    public bool _RefreshScale;

    [Header("Shader")]
    public bool _RefreshShader;

    // Shader Properties
    private static readonly int _HUE = Shader.PropertyToID("_Hue");
    private static readonly int _SATURATION = Shader.PropertyToID("_Saturation");
    private static readonly int _BRIGHTNESS = Shader.PropertyToID("_Brightness");
    private static readonly int _CONTRAST = Shader.PropertyToID("_Contrast");

    private static readonly int _TINT = Shader.PropertyToID("_ColorTint");



    private void Start()
    {
        if (_findRendersOnStart) { FindRenders(); }
    }

    private void Update()
    {
        Handle_RefreshShader();
        Handle_RefreshScale();
    }


    public void FindRenders()
    {
        _skinnedObjRenders = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        // GetComponentsInChildren includes renderers on this object itself, and this overload
        // skips inactive children.
        _objRenders = gameObject.GetComponentsInChildren<MeshRenderer>();
    }




    public void Enable_RefreshScale() => _RefreshScale = true;

    public void Enable_RefreshShader() => _RefreshShader = true;

    void Disable_RefreshScale() => _RefreshScale = false;

    void Disable_RefreshShader() => _RefreshShader = false;




    void Handle_RefreshScale()
    {
        if (!_RefreshScale) { return; }
        if (_objModel == null) { return; }


        // With a factor of 12.65 × deltaTime, at 60 fps each frame closes about 21% of the
        // remaining gap to the target scale.
        _objModel.transform.localScale = Vector3.Lerp(_objModel.transform.localScale,
            Vector3.one * _setVisualScale, 12.65f * Time.deltaTime);


        // Start Disable Invoker Call
        if (IsInvoking("Disable_RefreshScale")) { return; }

        Invoke("Disable_RefreshScale", 0.95f);
    }


    void Handle_RefreshShader()
    {
        if (!_RefreshShader) { return; }
        if (_objModel == null) { return; }

        if (_skinnedObjRenders.Length == 0 && _objRenders.Length == 0 && _dynamicObjRenders.Count == 0) { return; }


        foreach (var _objRender in _skinnedObjRenders)
        {
            // Reading materials gives this renderer its own material instances, so the change
            // affects only this renderer, and the edited array is assigned back to apply it.
            var _mat = _objRender.materials;

            for (int i = 0; i < _mat.Length; i++)
            {
                // At 60 fps each frame moves about 2.4% of the way toward white. Over the 1.25 s
                // period about 16% of the starting difference remains when the flag clears.
                _mat[i].SetColor(_TINT, Color.Lerp(_mat[i].GetColor(_TINT), Color.white, 1.45f * Time.deltaTime));
            }

            _objRender.materials = _mat;
        }


        foreach (var _objRender in _objRenders)
        {
            var _mat = _objRender.materials;

            for (int i = 0; i < _mat.Length; i++)
            {
                _mat[i].SetColor(_TINT, Color.Lerp(_mat[i].GetColor(_TINT), Color.white, 1.45f * Time.deltaTime));
            }

            _objRender.materials = _mat;
        }


        foreach (var _objRender in _dynamicObjRenders)
        {
            var _mat = _objRender.materials;

            for (int i = 0; i < _mat.Length; i++)
            {
                _mat[i].SetColor(_TINT, Color.Lerp(_mat[i].GetColor(_TINT), Color.white, 1.45f * Time.deltaTime));
            }

            _objRender.materials = _mat;
        }

        if (IsInvoking("Disable_RefreshShader")) { return; }

        Invoke("Disable_RefreshShader", 1.25f);
    }



    #region Color Adjust Shader

    /// <summary>
    /// Sets all four adjustment floats on every material of all three sources. Unlike the tint
    /// methods, it does not check for a model or for empty sources first.
    /// </summary>
    public void Apply_ColorAdjustShaderParams(float _h, float _s, float _b, float _c)
    {
        foreach (var _objRender in _skinnedObjRenders)
        {
            var _mat = _objRender.materials;


            for (int i = 0; i < _mat.Length; i++)
            {
                _mat[i].SetFloat(_HUE, _h);
                _mat[i].SetFloat(_SATURATION, _s);
                _mat[i].SetFloat(_BRIGHTNESS, _b);
                _mat[i].SetFloat(_CONTRAST, _c);
            }

            _objRender.materials = _mat;
        }


        foreach (var _objRender in _objRenders)
        {
            var _mat = _objRender.materials;


            for (int i = 0; i < _mat.Length; i++)
            {
                _mat[i].SetFloat(_HUE, _h);
                _mat[i].SetFloat(_SATURATION, _s);
                _mat[i].SetFloat(_BRIGHTNESS, _b);
                _mat[i].SetFloat(_CONTRAST, _c);
            }

            _objRender.materials = _mat;
        }

        foreach (var _objRender in _dynamicObjRenders)
        {
            var _mat = _objRender.materials;


            for (int i = 0; i < _mat.Length; i++)
            {
                _mat[i].SetFloat(_HUE, _h);
                _mat[i].SetFloat(_SATURATION, _s);
                _mat[i].SetFloat(_BRIGHTNESS, _b);
                _mat[i].SetFloat(_CONTRAST, _c);
            }

            _objRender.materials = _mat;
        }
    }

    /// <summary>
    /// Sets the tint at once on every material. If the shader refresh is enabled, it later eases
    /// the tint back toward white.
    /// </summary>
    public void GlowTintShader(Color _color)
    {
        if (_objModel == null) { return; }
        if (_skinnedObjRenders.Length == 0 && _objRenders.Length == 0 && _dynamicObjRenders.Count == 0) { return; }


        foreach (var _objRender in _skinnedObjRenders)
        {
            var _mat = _objRender.materials;

            for (int i = 0; i < _mat.Length; i++)
            {
                _mat[i].SetColor(_TINT, _color);
            }

            _objRender.materials = _mat;
        }


        foreach (var _objRender in _objRenders)
        {
            var _mat = _objRender.materials;

            for (int i = 0; i < _mat.Length; i++)
            {
                _mat[i].SetColor(_TINT, _color);
            }

            _objRender.materials = _mat;
        }


        foreach (var _objRender in _dynamicObjRenders)
        {
            var _mat = _objRender.materials;

            for (int i = 0; i < _mat.Length; i++)
            {
                _mat[i].SetColor(_TINT, _color);
            }

            _objRender.materials = _mat;
        }
    }

    #endregion
}
