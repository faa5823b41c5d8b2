/*
 * Armor item asset holding an armor type, texture and colour-adjust settings, plus groups of
 * fields under helm, chestpiece and leggings headers. Those cover a helm index and colour, arm
 * texturing, a robe skirt and shoulder pads, and whether leg texturing covers only the upper leg
 * or also the feet.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "armor_", menuName = "ScriptableObjects/Item/Armor", order = 3)]
public class ScriptableArmor : ScriptableEquipment
{
    [Header("Armor Parameters")]
    public ArmorType armorType = ArmorType.Helm;

    [Header("Armor Visuals")]
    public Texture _armorTexture = null;
    public ColorAdjustShader_Profile _colorAdjustParams = new ColorAdjustShader_Profile()
    {
        _hue = 0.0f,
        _saturation = 1.0f,
        _brightness = 0.0f,
        _contrast = 1.0f
    };

    [Header("Helm Params")]
    public int _helmIndex = 0;
    public ColorAdjustShader_Profile _helmColorAdjustParams = new ColorAdjustShader_Profile()
    {
        _hue = 0.0f,
        _saturation = 1.0f,
        _brightness = 0.0f,
        _contrast = 1.0f
    };

    [Header("Chestpiece Params")]
    public bool _textureArms = true;
    public bool _useRobeSkirt = false;
    /// <summary>
    /// Byte-backed choice of which shoulders show the pad mesh, or none.
    /// </summary>
    public enum ShoulderPadDisplayType : byte { None, Both, Left, Right }
    [Space]
    public ShoulderPadDisplayType _shoulderPadDisplayType = ShoulderPadDisplayType.None;
    public Mesh _shoulderpadMesh = null;
    public Texture _shoulderpadTexture = null;

    [Header("Leggings Params")]
    public bool _textureUpperLegOnly = false;
    public bool _textureFeet = true;
}
