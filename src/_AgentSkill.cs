using System.Collections.Generic;

/// <summary>
/// One skill of a fighter: how it finds targets, what its functions do, its cooldown and growth.
/// </summary>
public struct _AgentSkill
{
    public Dictionary<string, _FuncParam> funcs;
    public _TargetParam mainTarget;                     // mainTarget.type == null: no targeting
    public Dictionary<string, _TargetParam> targets;    // per-function override of mainTarget
    public int[] rate;                                  // percent chance per level, null = always
    public Dictionary<string, float[]> growth;          // by growth level
    public int noRateSkill;                             // used instead when the rate roll fails
    public int skillForNoTarget;                        // <= 0: none
    public string execFunc;                             // coroutine started by name, "" = none
    public float fCoolTime;
    public float fExecuteDelay;
    public string weapon;                               // "Arrow", "Bomb", "Magic", "Bow", ...
    public string bullet;                               // key into funcs, may be null
    public bool isCritical;

    /// <summary>
    /// Clears the per-use target lists of the main target and of every override.
    /// </summary>
    public void init()
    {
        mainTarget.init();
        if (null == targets)
            return;

        List<string> keys = new List<string>(targets.Keys);
        for (int i = 0; i < keys.Count; ++i)
        {
            _TargetParam target = targets[keys[i]];
            target.init();
            targets[keys[i]] = target;
        }
    }
}
