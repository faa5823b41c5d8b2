/*
 * Serializable data holder for a character's look: a race tag, integer part selections, a display
 * flag, six body-shape weight floats and a skin color profile.
 */
using UnityEngine;

[System.Serializable]
public class PlayerAppearance_Profile
{
    public string _setRaceTag;

    public int _setEye;
    public int _setMouth;
    public int _setHairStyle;
    public int _setEar;
    public int _setTail;

    public bool _displayBoobs;

    public float _heightWeight;
    public float _torsoWeight;
    public float _armWeight;
    public float _boobWeight;
    public float _bellyWeight;
    public float _bottomWeight;

    public ColorAdjustShader_Profile _setSkinColorProfile;
}
