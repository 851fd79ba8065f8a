/// <summary>
/// A fighter's stats, one entry per unit level; a level past the end uses the last entry.
/// fMapMax is null for units without a magic attack.
/// </summary>
public struct _UnitStat
{
    public float[] fHp;
    public float[] fAp;
    public float[] fApMax;
    public float[] fMap;
    public float[] fMapMax;
    public float[] fDp;
    public float[] fMdp;
    public float[] fSpeed;
    public float[] fMoveRange;      // [0] = engage range
    public float[] fAccuracy;       // 0..1, may be null (0)
    public float[] fCritical;       // critical hit multiplier, may be null (1)

    /// <summary>
    /// Puts this level's values into the unit's current stats. The bonus rate fDamage is reset;
    /// fDamageBase (raised by add_damage) belongs to the unit and is left as it is.
    /// </summary>
    public void copy_data(ref _UnitCurStat _cur, int _level)
    {
        _cur.fAp = at(fAp, _level, 0f);
        _cur.fApMax = at(fApMax, _level, 0f);
        _cur.fMap = at(fMap, _level, 0f);
        _cur.fMapMax = at(fMapMax, _level, 0f);
        _cur.fDp = at(fDp, _level, 0f);
        _cur.fMdp = at(fMdp, _level, 0f);
        _cur.fSpeed = at(fSpeed, _level, 0f);
        _cur.fAccuracy = at(fAccuracy, _level, 0f);
        _cur.fCritical = at(fCritical, _level, 1f);
        _cur.fDamage = 0f;
    }

    static float at(float[] _values, int _level, float _default)
    {
        if (null == _values || _values.Length == 0)
            return _default;
        if (_level >= _values.Length)
            _level = _values.Length - 1;
        if (_level < 0)
            _level = 0;
        return _values[_level];
    }
}
