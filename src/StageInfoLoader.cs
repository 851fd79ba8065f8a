using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Loads a stage definition into m_stage. Stage definitions are the game's encrypted level data
/// ("common/Data/levelData_&lt;id&gt;&lt;suffix&gt;", read through
/// Helper.getTextFromEncryptedResource), which cannot be read here, so a load gives an empty level
/// and logs it; a battle is given its level through set_stage.
/// </summary>
public class StageInfoLoader
{
    private static StageInfoLoader s_instance = null;

    public static StageInfoLoader instance()
    {
        if (null == s_instance)
        {
            s_instance = new StageInfoLoader();
        }
        return s_instance;
    }

    /// <summary>
    /// The last loaded stage; the battle plays it without loading again.
    /// </summary>
    public _StageLevel m_stage = null;

    /// <summary>
    /// Monster ids of the loaded stage with how often each appears; the battle fills its pools
    /// from the keys.
    /// </summary>
    public Dictionary<string, int> m_dicName = new Dictionary<string, int>();

    /// <summary>
    /// A story stage at a difficulty: Story "", Challenge "CH", Hard "HA", Hell "HE" after the id.
    /// The flag's meaning is left open by the callers and is not used.
    /// </summary>
    public IEnumerator co_load(int _stageId, Globals.DIFFICULTY _difficulty, bool _flag)
    {
        string suffix = string.Empty;
        switch (_difficulty)
        {
            case Globals.DIFFICULTY.Challenge: suffix = "CH"; break;
            case Globals.DIFFICULTY.Hard: suffix = "HA"; break;
            case Globals.DIFFICULTY.Hell: suffix = "HE"; break;
        }

        return co_load_level(_stageId + suffix);
    }

    /// <summary>
    /// A named mode's stage, e.g. "infinity".
    /// </summary>
    public IEnumerator co_load(string _mode, bool _flag)
    {
        return co_load_level(_mode);
    }

    IEnumerator co_load_level(string _name)
    {
        string path = "common/Data/levelData_" + _name;
        string text = Helper.getTextFromEncryptedResource(path, "levelData");
        if (string.IsNullOrEmpty(text))
        {
            Debug.Log("StageInfoLoader: no readable level data for " + path + ", the stage is empty");
        }

        set_stage(new _StageLevel());
        yield return null;
    }

    /// <summary>
    /// Makes the level the current stage and lists its monsters (waves and stage events) in
    /// m_dicName.
    /// </summary>
    public void set_stage(_StageLevel _level)
    {
        m_stage = _level;
        m_dicName.Clear();
        if (null == _level)
            return;

        for (int i = 0; i < _level.listWaves.Count; ++i)
        {
            List<_StagePathAttack> paths = _level.listWaves[i].listPathAttacks;
            for (int j = 0; j < paths.Count; ++j)
            {
                for (int k = 0; k < paths[j].listttacks.Count; ++k)
                {
                    add_name(paths[j].listttacks[k].strMonName);
                }
            }
        }

        for (int i = 0; i < _level.listEvents.Count; ++i)
        {
            add_name(_level.listEvents[i].strEventMonId);
        }
    }

    void add_name(string _monId)
    {
        if (string.IsNullOrEmpty(_monId))
            return;

        int count;
        m_dicName.TryGetValue(_monId, out count);
        m_dicName[_monId] = count + 1;
    }
}
