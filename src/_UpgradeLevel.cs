using System.Collections.Generic;

/// <summary>
/// Cost and effect of one upgrade level. A gem price (cash &gt; 0) replaces the gold price; skill 0
/// also takes its first need item, the other skills take stars (gateStone).
/// </summary>
public class _UpgradeLevel
{
    public int cash;
    public int money;
    public int gateStone;
    public List<_UpgradeNeedItem> needItems = new List<_UpgradeNeedItem>();
    public List<_UpgradeBuff> buffs = new List<_UpgradeBuff>();
    public string value = string.Empty;     // the upgraded value shown after this level, may be ""
    public float prev;                      // value before the first level (unit panel)
}
