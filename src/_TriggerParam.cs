using System.Collections.Generic;

// A conditional skill of a unit (_UnitInfo.arrTrigger), checked every frame by Agent.co_state_trigger.
public struct _TriggerParam
{
    public float fRemainCount;      // times it may still fire
    public float fCurDelay;         // delay left before the condition is checked again
    public float fDelay;
    public float fCurCoolTime;      // cooldown left
    public float[] fCoolTime;       // cooldown per level
    public int openLevel;           // lowest unit level it fires at
    public int nSkill;              // skill index it runs
    public bool isLoop;             // becomes a passive skill
    public bool isIdle;             // attacks with nSkill while idle
    public string execute;          // method run by name (null = none)
    public string type;             // "Dead", "HP_P", "Time", "Distance"
    public string op;               // "<", "<=", ">", ">=", anything else = equality
    public string[] value;
    public Dictionary<string, string> param;    // "side": 0 = warriors, else monsters
}
