// The current values of a unit's stats at its level (Agent.m_curData), filled by _UnitStat.copy_data.
public struct _UnitCurStat
{
    public float fDamageBase;   // bonus damage rate from infinity levels
    public float fDamage;       // bonus damage rate
    public float fSpeed;        // move speed, map units per second
    public float fMap;          // magic attack min / max
    public float fMapMax;
    public float fAp;           // physical attack min / max
    public float fApMax;
    public float fAccuracy;     // 0..1, moves the roll's minimum toward its maximum
    public float fMdp;          // magic defence
    public float fDp;           // physical defence
    public float fCritical;     // critical multiplier
}
