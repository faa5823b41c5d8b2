using UnityEngine;


// -- Scriptable Quest Template Class -- //
// 
// -- Class contains variables that declare quest parameters. These 
// are static variabels that do not change. Any variables that change 
// when the quest players will be contained in a helper class 
// aside from the manager class.
// 
// -- Quest parameters include: Name, Race Req'd, Class Req'd, Level Req'd, 
// Item Rewards, Experience Rewards, Currency Rewards or any 
// variable declaring quest design specifics
//
// -- This scriptable template can be used for the SRE editor or game logic 
// if the designer choses to implement that specific way of quest design. 
// Otherwise it is not required to do so, the Class-based choice will 
// suit this project better.

[CreateAssetMenu(fileName = "quest_", menuName = "ScriptableObjects/Game Logic/Quest")]
public class ScriptableQuest : ScriptableObject
{
    [Header("Scriptable Quest")]
    public string _questName = "new quest";
    [TextArea] public string _questDescription;
    public bool _isQuestRepeatable = false;

    // -- Quest requirements
    public ScriptablePlayerRace _raceRequirement;
    public ScriptablePlayerBaseClass _baseClassRequirement;
    public ScriptablePlayerSubClass _subClassRequirement;
    [Header("Quest Requirements")]
    public int _questLevel = 1;

    // -- Quest rewards
    public ScriptableItem[] _questItemRewards;
    [Header("Quest Rewards")]
    public int _questExperienceReward = 100;
    public int _questCurrencyReward = 50;
}
