/*
 * Shows one save slot in the character select list and makes it the active file when clicked; each
 * frame it marks itself selected when its file is ProfileDataManager's current one.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectListDataEntry : ListDataEntry
{
    [Header("Character Select Data Entry")]
    public Button _characterFileSelectButton = null;
    public CharacterFile _characterFileData;

    [SerializeField] Image _selectedImage = null;
    [SerializeField] Text _characterNicknameText;
    [SerializeField] Text _characterInfoText;

    public void Select_CharacterData()
    {
        // The entry's _dataID serves as the slot index.
        ProfileDataManager._current.Set_FileIndex(_dataID);
    }
   
    private void Update()
    {
        _selectedImage.enabled = _characterFileData == ProfileDataManager._current._characterFile;

        if (_characterFileData._isEmptySlot)
        {
            _characterNicknameText.text = "Empty Slot";
            _characterInfoText.text = "-";
        }
        else
        {
            _characterNicknameText.text = _characterFileData._nickName;
            // Level comes from the stats profile, so level 3 shows "Lv. 3 Freelancer".
            _characterInfoText.text = string.Format("Lv. {0} Freelancer", _characterFileData._statsProfile._currentLevel);
        }
    }
}
