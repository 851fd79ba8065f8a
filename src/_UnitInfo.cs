using System.Collections.Generic;

/// <summary>
/// A fighter's skills, triggers and extra settings (dicInfo: "active_time", "life_time",
/// "summon_count", "price", ...).
/// </summary>
public struct _UnitInfo
{
    public Dictionary<string, string> dicInfo;
    public bool activeTouch;            // the active skill needs a tap on its target
    public bool isFlying;
    public _AgentSkill[] arrSkills;
    public int[] arrEnterSkill;         // queued once on Start, may be null
    public int[] arrPassiveSkill;       // may be null
    public int[] arrLoopSkill;          // default rotation, may be null
    public int giveExp;                 // experience given to the unit that kills this one
    public _TriggerParam[] arrTrigger;  // never null
}
