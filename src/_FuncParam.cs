using System.Collections.Generic;

/// <summary>
/// Parameters of one skill function (e.g. "melee", a bullet name, "summon"): per-level strings,
/// parsed by the user and clamped to the last entry.
/// </summary>
public struct _FuncParam
{
    public Dictionary<string, string[]> param;
}
