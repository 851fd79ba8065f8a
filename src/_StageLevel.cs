using System.Collections.Generic;

/// <summary>
/// One stage definition: what the player may use, starting lives and gold, the waves, the stage
/// events, the closed sites and the rewards.
/// </summary>
public class _StageLevel
{
    public bool disableHero1;
    public bool disableHero2;
    public bool disableHon;
    public bool disableSummon;
    public bool disableThunder;
    public bool disableItem;
    public bool disablePet;

    public int nLife;
    public int nGold;
    public int nMaxTowerGrade;      // 1-6
    public int star2;               // lives left needed for 2 stars
    public int star3;               // lives left needed for 3 stars

    public List<_StageWave> listWaves = new List<_StageWave>();
    public List<_StageClosedSite> closedSite = new List<_StageClosedSite>();
    public List<_StageEvent> listEvents = new List<_StageEvent>();

    public _SubReward firstReward = new _SubReward();
    public _SubReward defaultReward = new _SubReward();
    public _SubReward randomReward = new _SubReward() { subItem = new List<_SubReward>() };
}
