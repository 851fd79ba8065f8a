using System.Collections.Generic;

/// <summary>
/// One skill of an upgrade tree. levels[k] is the cost and value of going from level k to k + 1.
/// </summary>
public class _UpgradeSkill
{
    public int id;
    public string icon;     // texture under "/03_Skill/"
    public List<_UpgradeLevel> levels = new List<_UpgradeLevel>();
}
