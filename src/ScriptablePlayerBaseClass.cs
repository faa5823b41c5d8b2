using UnityEngine;

// -- Scriptable Player Base Class (role and etc.)
[CreateAssetMenu(fileName = "baseClass_", menuName = "ScriptableObjects/Game Logic/Classes/Base Class")]
public class ScriptablePlayerBaseClass : ScriptableObject
{
    [Header("Scriptable Base Class Parameters")]
    public string _baseClassName = string.Empty;

    /// <summary>
    /// Free text shown to players; empty by default.
    /// </summary>
    [TextArea] public string _baseClassDescription = string.Empty;

    // -- Potential Sub-classes of a base class
    public ScriptablePlayerSubClass[] _subClasses = new ScriptablePlayerSubClass[2];
}
