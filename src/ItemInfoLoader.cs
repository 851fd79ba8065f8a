using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// The item tables (Data/items.xml), loaded on first use: one &lt;table name="..."&gt; per table
/// ("InGame", "InGameShop", "Gold", "Gem", "HeroShop", "Hero", "Gacha", "Gacha7", "GachaDaily",
/// "Food", "Hon", "Mercenary", "Material", "Money", "Cash") with one &lt;item&gt; per row. Row
/// attributes fill the _ItemInfo fields of the same name (type defaults to the table name); any
/// other attribute goes to dicStat. &lt;reward&gt; children are the row's reward tree.
/// </summary>
public class ItemInfoLoader
{
    /// <summary>
    /// Ids of the "InGame" items (row id = 1-based row index).
    /// </summary>
    public static class ITEM_ID
    {
        public const int ADD_GOLD = 1;
        public const int ADD_LIFE = 2;
        public const int FREEZE = 3;
        public const int BIG_BOMB = 4;
        public const int SUPER_BOMB = 5;
        public const int MEGA_BOMB = 6;
        public const int SMALL_BOMB = 7;
    }

    private static ItemInfoLoader s_instance = null;

    public static ItemInfoLoader instance()
    {
        if (null == s_instance)
        {
            s_instance = new ItemInfoLoader();
            s_instance.load();
        }
        return s_instance;
    }

    public Dictionary<string, List<_ItemInfo>> m_items = new Dictionary<string, List<_ItemInfo>>();

    /// <summary>
    /// Store product ids of the "Gem" rows, in row order; set_iap_info fills it for IapManager.
    /// </summary>
    public List<string> m_productIds = new List<string>();

    void load()
    {
        XmlDocument doc = FighterInfoLoader.load_xml("Data/items");
        if (null == doc)
            return;

        foreach (XmlElement table in doc.GetElementsByTagName("table"))
        {
            string name = table.GetAttribute("name");
            List<_ItemInfo> rows = new List<_ItemInfo>();
            foreach (XmlNode node in table.ChildNodes)
            {
                XmlElement row = node as XmlElement;
                if (null != row && row.Name == "item")
                    rows.Add(parse_item(row, name));
            }
            m_items[name] = rows;
        }
    }

    static _ItemInfo parse_item(XmlElement _row, string _table)
    {
        _ItemInfo item = new _ItemInfo();
        item.type = _table;
        foreach (XmlAttribute a in _row.Attributes)
        {
            switch (a.Name)
            {
                case "id": item.id = int.Parse(a.Value, CultureInfo.InvariantCulture); break;
                case "type": item.type = a.Value; break;
                case "strName": item.strName = a.Value; break;
                case "strPicFile": item.strPicFile = a.Value; break;
                case "fValue": item.fValue = float.Parse(a.Value, CultureInfo.InvariantCulture); break;
                case "fValue2": item.fValue2 = float.Parse(a.Value, CultureInfo.InvariantCulture); break;
                case "nSale": item.nSale = int.Parse(a.Value, CultureInfo.InvariantCulture); break;
                case "nPrice": item.nPrice = int.Parse(a.Value, CultureInfo.InvariantCulture); break;
                case "isOpen": item.isOpen = a.Value == "true"; break;
                case "grade": item.grade = int.Parse(a.Value, CultureInfo.InvariantCulture); break;
                default: item.dicStat[a.Name] = a.Value; break;
            }
        }
        // A row without a list price is not on sale.
        if (!_row.HasAttribute("nPrice"))
            item.nPrice = item.nSale;

        _SubReward root = parse_reward(_row);
        if (null != root.subItem)
            item.reward = root;

        return item;
    }

    /// <summary>
    /// A reward node from its attributes type, id, count, max and its &lt;reward&gt; children.
    /// </summary>
    internal static _SubReward parse_reward(XmlElement _e)
    {
        _SubReward node = new _SubReward();
        node.type = _e.Name == "reward" ? _e.GetAttribute("type") : "Reward";
        node.id = FighterInfoLoader.int_attr(_e, "id", 0);
        if (_e.Name == "reward")
        {
            node.count = FighterInfoLoader.int_attr(_e, "count", 0);
            node.max = FighterInfoLoader.int_attr(_e, "max", 0);
        }

        foreach (XmlNode child in _e.ChildNodes)
        {
            XmlElement c = child as XmlElement;
            if (null == c || c.Name != "reward")
                continue;

            if (null == node.subItem)
                node.subItem = new List<_SubReward>();
            node.subItem.Add(parse_reward(c));
        }
        return node;
    }

    /// <summary>
    /// The row with that id in table _type; never null: an unknown id or table gives an empty row
    /// with id 0. Soul pieces ("HonPiece") are shown with their soul's row of "Hon".
    /// </summary>
    public _ItemInfo find_item_by_id(int _id, string _type = "InGame")
    {
        if (_type == "HonPiece")
            _type = "Hon";

        List<_ItemInfo> rows;
        if (null != _type && m_items.TryGetValue(_type, out rows))
        {
            for (int i = 0; i < rows.Count; ++i)
            {
                if (rows[i].id == _id)
                    return rows[i];
            }
        }

        _ItemInfo none = new _ItemInfo();
        none.id = 0;
        none.type = _type;
        return none;
    }

    /// <summary>
    /// Collects the store product ids ("pid") of the gem packs into m_productIds, where IapManager
    /// reads the products it registers with the store.
    /// </summary>
    public void set_iap_info()
    {
        m_productIds.Clear();

        List<_ItemInfo> rows;
        if (!m_items.TryGetValue("Gem", out rows))
            return;

        for (int i = 0; i < rows.Count; ++i)
        {
            string pid;
            if (rows[i].id > 0 && rows[i].dicStat.TryGetValue("pid", out pid) && !m_productIds.Contains(pid))
                m_productIds.Add(pid);
        }
    }
}
