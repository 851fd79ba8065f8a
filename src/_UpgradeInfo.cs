using System.Collections.Generic;

/// <summary>
/// One upgrade tree ("Archer", "Hon", ...): its skills, list index = skill id = save index.
/// </summary>
public class _UpgradeInfo
{
    public string type;     // the tree's key, as the upgrade saves and text keys use it
    public List<_UpgradeSkill> skills = new List<_UpgradeSkill>();
}
