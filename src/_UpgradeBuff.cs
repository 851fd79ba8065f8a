using System.Collections.Generic;

/// <summary>
/// What an owned upgrade level adds: for each target ("Meteor", "HonSlot", "Archer", ...) the
/// stats in dicStat ([0] is the value; keys ending in "_p" are percents).
/// </summary>
public class _UpgradeBuff
{
    public string[] target;
    public Dictionary<string, string[]> dicStat = new Dictionary<string, string[]>();
}
