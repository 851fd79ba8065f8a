/*
 * Reads the upgrade XML once, when instance() first creates the loader, into two dictionaries
 * keyed by each element's "key" attribute: one for towers and one for units. parse_info builds one
 * tree of skills from an element, and parse_level turns each level element into costs, needed
 * items and buffs. A key that appears twice keeps the tree read last. When load_xml gives null,
 * both dictionaries stay empty.
 */
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The upgrade trees (Data/upgrades.xml), loaded on first use: &lt;tower key="..."&gt; rows go to
/// m_upgradeTower, &lt;unit key="..."&gt; rows to m_upgradeUnit. Each has &lt;skill id icon&gt;
/// children with &lt;level cash money gateStone value prev&gt;, and in a level &lt;need id type
/// amount/&gt; and &lt;buff target="a,b" stat="v"/&gt; (every other buff attribute is a stat).
/// </summary>
public class UpgradeInfoLoader
{
    private static UpgradeInfoLoader s_instance = null;

    public static UpgradeInfoLoader instance()
    {
        if (null == s_instance)
        {
            s_instance = new UpgradeInfoLoader();
            // The XML is loaded here and nowhere else, so later edits to the file are not seen
            // until a new loader is made.
            s_instance.load();
        }
        return s_instance;
    }

    public Dictionary<string, _UpgradeInfo> m_upgradeTower = new Dictionary<string, _UpgradeInfo>();
    public Dictionary<string, _UpgradeInfo> m_upgradeUnit = new Dictionary<string, _UpgradeInfo>();

    void load()
    {
        XmlDocument doc = FighterInfoLoader.load_xml("Data/upgrades");
        if (null == doc)
            return;

        // GetElementsByTagName searches all descendants, not only direct children, so nested tower
        // or unit elements are read too.
        foreach (XmlElement e in doc.GetElementsByTagName("tower"))
            m_upgradeTower[e.GetAttribute("key")] = parse_info(e);
        foreach (XmlElement e in doc.GetElementsByTagName("unit"))
            m_upgradeUnit[e.GetAttribute("key")] = parse_info(e);
    }

    static _UpgradeInfo parse_info(XmlElement _e)
    {
        _UpgradeInfo info = new _UpgradeInfo();
        info.type = _e.GetAttribute("key");
        foreach (XmlElement s in _e.GetElementsByTagName("skill"))
        {
            _UpgradeSkill skill = new _UpgradeSkill();
            // A skill without an id is numbered by its position among the skills already read; for
            // example, the third skill gets 2.
            skill.id = FighterInfoLoader.int_attr(s, "id", info.skills.Count);
            skill.icon = s.GetAttribute("icon");
            foreach (XmlElement l in s.GetElementsByTagName("level"))
            {
                skill.levels.Add(parse_level(l));
            }
            info.skills.Add(skill);
        }
        return info;
    }

    static _UpgradeLevel parse_level(XmlElement _e)
    {
        _UpgradeLevel level = new _UpgradeLevel();
        level.cash = FighterInfoLoader.int_attr(_e, "cash", 0);
        level.money = FighterInfoLoader.int_attr(_e, "money", 0);
        level.gateStone = FighterInfoLoader.int_attr(_e, "gateStone", 0);
        level.value = _e.GetAttribute("value");
        level.prev = FighterInfoLoader.float_attr(_e, "prev", 0f);

        // Only direct children are read here. Text and comment nodes fail the cast and are
        // skipped.
        foreach (XmlNode node in _e.ChildNodes)
        {
            XmlElement c = node as XmlElement;
            if (null == c)
                continue;

            if (c.Name == "need")
            {
                _UpgradeNeedItem need = new _UpgradeNeedItem();
                need.id = FighterInfoLoader.int_attr(c, "id", 0);
                need.type = c.GetAttribute("type");
                // When amount is missing, one of the item is needed.
                need.amount = FighterInfoLoader.int_attr(c, "amount", 1);
                level.needItems.Add(need);
            }
            else if (c.Name == "buff")
            {
                _UpgradeBuff buff = new _UpgradeBuff();
                // The ?? turns a null from strings into an empty array, so target is never null.
                buff.target = FighterInfoLoader.strings(c.GetAttribute("target")) ?? new string[0];
                foreach (XmlAttribute a in c.Attributes)
                {
                    // Each attribute other than target becomes a stat under its own name; for
                    // example, damage="5" fills dicStat["damage"] from "5".
                    if (a.Name != "target")
                        buff.dicStat[a.Name] = FighterInfoLoader.strings(a.Value);
                }
                level.buffs.Add(buff);
            }
        }
        return level;
    }
}
