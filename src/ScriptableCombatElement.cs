/*
 * Asset data for a combat element: a display name, a reference to another element asset, optional
 * icon and hit-effect sprites, and three hit sound clips graded light, medium and heavy.
 */
using UnityEngine;

// -- Logic responsible for holding information about a combat element scriptable object
[CreateAssetMenu(fileName = "comElement_", menuName = "ScriptableObjects/Game Logic/Combat Element")]
public class ScriptableCombatElement : ScriptableObject
{
    [Header("Combat Element")] public string _elementName = "New Element";
    public ScriptableCombatElement _elementWeaknessAgainst;

    [Header("Visual")] public Sprite? _elementIcon = null;
    public Sprite? _elementHitEffect = null;

    public AudioClip _lightHitSfx;
    public AudioClip _mediumHitSfx;
    public AudioClip _heavyHitSfx;
}
