/*
 * Stores character save slots on disk (fifteen by default), loads them into memory at start, and
 * saves, reads or deletes one slot file at a time. A single instance is kept and sets the data
 * folder in Awake. Start then loads every slot index and passes the array to the character-select
 * manager. The selected index is clamped to the array, and it decides which entry becomes
 * _characterFile and which numbered file Save and Delete use. Loading goes through
 * ProfileFileBinder, and a file that cannot be read is treated as an empty slot.
 */
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

[System.Serializable]
public class CharacterFile
{
    public string _nickName;
    public int _currency;

    public PlayerAppearance_Profile _appearanceProfile;
    public PlayerStats_Profile _statsProfile;
    public ItemData[] _inventoryProfile;

    /// <summary>
    /// Set to true when a slot has no file or its file fails to load, and set to false on every
    /// save.
    /// </summary>
    public bool _isEmptySlot;
}


[System.Serializable]
public class ColorAdjustShader_Profile
{
    /// <summary>
    /// Range limits only the inspector sliders. Values assigned from code are not clamped.
    /// </summary>
    [Range(-360f, 360f)] public float _hue;
    [Range(0f, 2f)] public float _saturation;
    [Range(-1f, 1f)] public float _brightness;
    [Range(0f, 2f)] public float _contrast;
}


/// <summary>
/// Admits only the types a saved character file holds, so reading a profile rebuilds no other type.
/// </summary>
public class ProfileFileBinder : SerializationBinder
{
    static readonly System.Type[] _profileTypes =
    {
        typeof(CharacterFile), typeof(PlayerAppearance_Profile), typeof(ColorAdjustShader_Profile),
        typeof(PlayerStats_Profile), typeof(AttributeData), typeof(ItemData),
    };

    /// <summary>
    /// Types are matched only by full name and the assembly name is ignored, so a matching name
    /// from any assembly resolves to the listed type.
    /// </summary>
    public override System.Type BindToType(string assemblyName, string typeName)
    {
        foreach (System.Type _type in _profileTypes)
            if (_type.FullName == typeName) return _type;

        // Any type not in the list stops deserialization. Load_ProfileData catches this exception
        // and marks the slot as empty.
        throw new SerializationException($"Type '{typeName}' is not part of a character file.");
    }
}


public class ProfileDataManager : MonoBehaviour
{
    public static ProfileDataManager _current;
    [SerializeField] private CharacterSelectManager _charSelectManager = null;

    [Header("Data Pathing / Selection")]
    [SerializeField] private string _dataPath = string.Empty;
    [SerializeField] private bool _usePersistantDataPath = false;
    private int _selectedFileIndex = 0;
    public int _SelectedFileIndex
    {
        get { return _selectedFileIndex; }

        set
        {
            // Clamps the index into the range 0 to Length-1. With 15 slots, 20 becomes 14 and -3
            // becomes 0.
            if (value < 0) { value = 0; }
            if (value > _characterFiles.Length - 1) { value = _characterFiles.Length - 1; }

            _selectedFileIndex = value;
        }
    }


    [Header("Saved Files")]
    [SerializeField] private CharacterFile[] _characterFiles = new CharacterFile[15];

    [Header("Set Character File")]
    public CharacterFile _characterFile;

    private bool _isLoadingFiles = false;

    private void Awake()
    {
        if (_current == null)
        {
            _current = this;
        }

        else
        {
            // A second manager destroys itself and returns before the path is set, so the first
            // instance stays the only one.
            Destroy(gameObject);
            return;
        }

        if (_usePersistantDataPath)
        {
            _dataPath = Application.persistentDataPath;
        }

        else
        {
            _dataPath = Application.dataPath + "/profileCollections/";
        }
    }


    private void Start() => Cache_CharacterFiles();

    private void Cache_CharacterFiles()
    {
        // Cache Character Files
        {
            // Every slot is loaded in index order before the select screen receives the array.
            for (int i = 0; i < _characterFiles.Length; i++)
            {
                Load_ProfileData(i);
            }


            _charSelectManager.Initalize_CharacterFiles(_characterFiles);
        }
    }

    public void Set_FileIndex(int _fileIndex)
    {
        _SelectedFileIndex = _fileIndex;
        // Reads the clamped backing field rather than the argument, so an out-of-range request
        // selects the nearest slot.
        _characterFile = _characterFiles[_selectedFileIndex];

        MainMenuManager._current.GetComponent<CharacterSelectManager>().Apply_CharacterSelectDisplay();
    }


    #region Save and Load Methods

    [ContextMenu("Save")]
    public void Save_ProfileData()
    {
        // Create Directory if one doesnt Exist
        {
            if (!Directory.Exists(_dataPath))
            {
                Directory.CreateDirectory(_dataPath);
            }
        }


        // Allow Update to Stats
        if (Player._mainPlayer)
        {
            // A main player exists only during gameplay. In that case the live nickname, stats,
            // currency, items and appearance are copied into the file before it is written.
            PlayerStats _stats = Player._mainPlayer.GetComponent<PlayerStats>();
            PlayerInventory _inventory = Player._mainPlayer.GetComponent<PlayerInventory>();
            PlayerVisual _visual = Player._mainPlayer.GetComponent<PlayerVisual>();


            _characterFile._nickName = Player._mainPlayer._nickname;
            // Stats are not copied here. PlayerStats writes them into the profile itself.
            _stats.ApplyStatData_ToProfile();
            _characterFile._currency = _inventory._currentCurrency;
            // ToArray takes a snapshot of the held-item list, so later inventory changes do not
            // affect the saved file.
            _characterFile._inventoryProfile = _inventory._heldItems.ToArray();
            _characterFile._appearanceProfile = _visual._playerAppearanceProfile;
        }

        else
        {
            // With no player, saving is allowed only during character creation. In any other menu
            // state the method returns and nothing is written.
            if (MainMenuManager._current._mainMenuCondition != MainMenuCondition.CharacterCreation) { return; }
        }


        // Overwrite Data Save
        {
            _characterFile._isEmptySlot = false;

            // Save
            IFormatter _formatter = new BinaryFormatter();
            // FileMode.Create replaces any existing file for the slot. Slot 3, for example, is
            // written to "characterProfile_3" in the data folder.
            Stream _stream = new FileStream(_dataPath + string.Format("/characterProfile_{0}",
                _selectedFileIndex), FileMode.Create, FileAccess.Write);

            _formatter.Serialize(_stream, _characterFile);
            _stream.Close();
        }

    }

    // Load Data From Data File
    [ContextMenu("Load")]
    public void Load_ProfileData(int _index)
    {
        // If File Doesn't Exist
        if (!File.Exists(_dataPath + string.Format("/characterProfile_{0}",
            _index)))
        {
            // The in-memory entry is kept and only flagged as empty. Its other fields keep
            // whatever values they had before.
            _characterFiles[_index]._isEmptySlot = true;
            return;
        }


        // Load File
        {
            IFormatter _formatter = new BinaryFormatter() { Binder = new ProfileFileBinder() };
            Stream _stream = new FileStream(_dataPath + string.Format("/characterProfile_{0}",
                _index), FileMode.Open, FileAccess.Read);


            // A corrupt or refused file reads as an empty slot; the stream is closed either way.
            try
            {
                // On success the array element is replaced by the newly deserialized object, not
                // updated in place.
                _characterFiles[_index] = (CharacterFile)_formatter.Deserialize(_stream);
            }
            catch (SerializationException)
            {
                _characterFiles[_index]._isEmptySlot = true;
            }
            finally
            {
                _stream.Close();
            }
        }
    }


    [ContextMenu("Delete")]
    public void Delete_ProfileData()
    {
        // If File Doesn't Exist
        if (!File.Exists(_dataPath + string.Format("/characterProfile_{0}",
            _selectedFileIndex)))
        {
            // With no file for the selected slot, the method returns and leaves the in-memory data
            // unchanged.
            return;
        }

        // Delete File
        {
            File.Delete(_dataPath + string.Format("/characterProfile_{0}",
                _selectedFileIndex));


            // Reset Character Data
            _characterFiles[_selectedFileIndex]._nickName = string.Empty;
            // After the file is deleted, the in-memory entry is reset in place to blank stats,
            // blank appearance and an empty inventory.
            _characterFiles[_selectedFileIndex]._currency = 0;

            PlayerStats_Profile _statsData = new PlayerStats_Profile() { _attributes = new AttributeData[0] };
            PlayerAppearance_Profile _appearanceData = new PlayerAppearance_Profile()
            {
                _armWeight = 0f,
                _bellyWeight = 0f,
                _boobWeight = 0f,
                _bottomWeight = 0f,
                _torsoWeight = 0f,
                _heightWeight = 0f,

                _setRaceTag = string.Empty,
                _setHairStyle = 0,
                _setEye = 0,

                _setSkinColorProfile = new ColorAdjustShader_Profile(),
            };


            _characterFiles[_selectedFileIndex]._statsProfile = _statsData;
            _characterFiles[_selectedFileIndex]._appearanceProfile = _appearanceData;
            _characterFiles[_selectedFileIndex]._inventoryProfile = new ItemData[0];

            // Refresh CacheCharacterFiles
            {
                // Reloading marks the slot as empty because its file is gone, while the reset
                // fields remain. The select entries are then cleared and rebuilt from the reloaded
                // array.
                Cache_CharacterFiles();

                _charSelectManager.Clear_SelectEntries();
                _charSelectManager.Initalize_CharacterFiles(_characterFiles);
            }
        }
    }

    #endregion
}
