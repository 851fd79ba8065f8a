using System.Collections.Generic;

/// <summary>
/// One row of an item table (see ItemInfoLoader). dicStat holds the row's extra values ("pid" of a
/// gem pack, "exp" and "need_gold" of a food, "cost" of a soul).
/// </summary>
public class _ItemInfo
{
    public int id;
    public string type;
    public string strName = string.Empty;
    public string strPicFile = string.Empty;
    public float fValue;
    public float fValue2;
    public int nSale;       // price charged
    public int nPrice;      // list price; differs from nSale for a sale
    public bool isOpen = true;
    public int grade;
    public Dictionary<string, string> dicStat = new Dictionary<string, string>();
    public _SubReward reward;   // chest and calendar rows: what the row gives

    /// <summary>
    /// The row's rewards. Rows whose entries are all plain items give the same list every time
    /// (the daily calendars); a "Group" entry (the chests) is drawn at random on each call.
    /// </summary>
    public List<ItemUserData> get_reward()
    {
        if (null == reward)
            return new List<ItemUserData>();

        return reward.get_reward();
    }
}
