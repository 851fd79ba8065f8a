using System.Collections.Generic;

/// <summary>
/// One row of the fighter or tower table: base stats, growth per growth level, skills, and what a
/// monster is worth.
/// </summary>
public class _Fighter
{
    public _UnitStat stat;
    public _UnitInfo info;
    public Dictionary<string, float[]> growth = new Dictionary<string, float[]>();    // by growth level
    public int nLife;           // lives a monster takes at the goal
    public int nRewardGold;     // kill gold in story mode
    public int nRewardMod;      // kill gold in the other modes
    public int nGrade;          // tower grade

    /// <summary>
    /// Writes a complete stat block into _stat: this fighter's base stats plus its growth at
    /// _growthLevel (clamped to the table) times _rate. The arrays are new, so copies of stat keep
    /// their values; a stat the fighter does not have (fMapMax of a physical attacker) stays null.
    /// </summary>
    public void add_growth_data(ref _UnitStat _stat, int _growthLevel, float _rate = 1f)
    {
        _stat.fHp = grow(stat.fHp, "hp", _growthLevel, _rate);
        _stat.fAp = grow(stat.fAp, "ap", _growthLevel, _rate);
        _stat.fApMax = grow(stat.fApMax, "ap_max", _growthLevel, _rate);
        _stat.fMap = grow(stat.fMap, "map", _growthLevel, _rate);
        _stat.fMapMax = grow(stat.fMapMax, "map_max", _growthLevel, _rate);
        _stat.fDp = grow(stat.fDp, "dp", _growthLevel, _rate);
        _stat.fMdp = grow(stat.fMdp, "mdp", _growthLevel, _rate);
        _stat.fSpeed = grow(stat.fSpeed, "speed", _growthLevel, _rate);
        _stat.fMoveRange = grow(stat.fMoveRange, "move_range", _growthLevel, _rate);
        _stat.fAccuracy = grow(stat.fAccuracy, "accuracy", _growthLevel, _rate);
        _stat.fCritical = grow(stat.fCritical, "critical", _growthLevel, _rate);
    }

    float[] grow(float[] _base, string _key, int _growthLevel, float _rate)
    {
        if (null == _base)
            return null;

        float add = 0f;
        float[] table;
        if (growth.TryGetValue(_key, out table) && table.Length > 0)
        {
            int index = _growthLevel;
            if (index >= table.Length)
                index = table.Length - 1;
            if (index < 0)
                index = 0;
            add = table[index] * _rate;
        }

        float[] result = new float[_base.Length];
        for (int i = 0; i < _base.Length; ++i)
        {
            result[i] = _base[i] + add;
        }
        return result;
    }
}
