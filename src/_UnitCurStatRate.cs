// Range bonuses of a unit (Agent.m_curRate, Agent.m_skillBuff).
public struct _UnitCurStatRate
{
    public float fAttackRangeP;     // fractional range bonus
    public float fAttackRange;      // flat range bonus
}
