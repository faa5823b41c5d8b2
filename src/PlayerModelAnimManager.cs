/*
 * Controls which weapon and shield meshes a player model shows, and passes model callbacks on to
 * PlayerCombat and PlayerVisual. Start hands every weapon and shield renderer to the parent
 * RenderModify and hides the weapon objects. The Show methods then keep at most one sheathed and
 * one unsheathed weapon active. _pCombat and _pVisual are hidden from the Inspector and must be
 * assigned before the combat or dash methods run.
 */
using UnityEngine;
using System.Collections;

public class PlayerModelAnimManager : MonoBehaviour
{
    public PlayerRaceModel _raceModel;

    [HideInInspector] public PlayerCombat _pCombat;
    [HideInInspector] public PlayerVisual _pVisual;

    [Header("Weapon Display")]
    public MeshRenderer[] _sheathedWeaponRenders;
    public MeshRenderer[] _unsheathedWeaponRenders;

    [Header("Shield Display")]
    public MeshRenderer _sheathedShieldRender;
    public MeshRenderer _unsheathedShieldRender;

    void Start()
    {
        Apply_WeaponMeshesToRenderModifier();
    }

    /// <summary>
    /// Needs a RenderModify on this object or a parent. Shield renderers are registered but left
    /// active.
    /// </summary>
    void Apply_WeaponMeshesToRenderModifier()
    {
        var renderModify = GetComponentInParent<RenderModify>();
        foreach (var _meshRender in _sheathedWeaponRenders)
        {
            renderModify._dynamicObjRenders.Add(_meshRender);
            _meshRender.gameObject.SetActive(false);
        }

        foreach (var _meshRender in _unsheathedWeaponRenders)
        {
            renderModify._dynamicObjRenders.Add(_meshRender);
            _meshRender.gameObject.SetActive(false);
        }

        renderModify._dynamicObjRenders.Add(_sheathedShieldRender);
        renderModify._dynamicObjRenders.Add(_unsheathedShieldRender);
    }

    public void Show_SheathedWeaponRender(int _index)
    {
        foreach (var meshObj in _sheathedWeaponRenders) { meshObj.gameObject.SetActive(false); }

        // _index must lie within the array; every other entry has been hidden first.
        _sheathedWeaponRenders[_index].gameObject.SetActive(true);
        _sheathedWeaponRenders[_index].enabled = true;

    }

    public void Hide_SheathedWeaponRenders()
    {
        foreach (var meshObj in _sheathedWeaponRenders) { meshObj.gameObject.SetActive(false); }
    }

    public void Show_UnsheathedWeaponRender(int _index)
    {
        foreach (var meshObj in _unsheathedWeaponRenders) { meshObj.gameObject.SetActive(false); }

        _unsheathedWeaponRenders[_index].gameObject.SetActive(true);
        _unsheathedWeaponRenders[_index].enabled = true;

    }

    public void Hide_UnsheathedWeaponRenders()
    {
        foreach (var meshObj in _unsheathedWeaponRenders) { meshObj.gameObject.SetActive(false); }
    }

    public void Init_RangedWeaponAttack()
    {
        _pCombat._InitShootRangedAttack();
    }

    public void Init_HitboxCollider()
    {
        _pCombat._meleeHitBox.SetActive(true);

        // Stopping by name before starting means a new hit restarts the timer, so an earlier run
        // cannot close the hitbox early.
        StopCoroutine("Reset_Hitboxes");
        StartCoroutine("Reset_Hitboxes");
    }

    IEnumerator Reset_Hitboxes()
    {
        // The hitbox stays on for the current weapon type's _hitboxTime, in seconds.
        yield return new WaitForSeconds(_pCombat._scriptableWeaponType._hitboxTime);
        Init_ResetAllHitboxes();
    }

    void Init_ResetAllHitboxes()
    {
        _pCombat._meleeHitBox.SetActive(false);
    }

    public void PlayDashEffect()
    {
        _pVisual._dashEffect.gameObject.SetActive(true);
    }
}
