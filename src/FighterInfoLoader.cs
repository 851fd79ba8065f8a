/*
 * Turns the XML text asset at Data/fighters into _Fighter objects. The first get_data (or load)
 * reads the file once into a dictionary of "fighter" elements keyed by their "key" attribute.
 * Every get_data then parses its row from scratch through parse_fighter, which hands skill, target
 * and trigger children to their own parsers. All list values pass through strings, then floats or
 * ints, which split on commas. The table readers and list parsers are internal static, so other
 * code in the assembly can call them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// The fighter table (Data/fighters.xml): heroes "hero&lt;N&gt;", mercenaries "mer&lt;N&gt;",
/// barrack soldiers "war&lt;N&gt;" and monsters / souls "mon&lt;id&gt;". get_data builds a fresh
/// _Fighter from its row on every call, so a unit may change its copy (trigger state, stats).
/// </summary>
public class FighterInfoLoader
{
    private static FighterInfoLoader s_instance = null;

    public static FighterInfoLoader instance()
    {
        if (null == s_instance)
        {
            s_instance = new FighterInfoLoader();
        }
        return s_instance;
    }

    /// <summary>
    /// Stays null until load runs and is never re-read afterwards. When the file is missing, this
    /// becomes an empty dictionary, so each later lookup warns and returns null instead of trying
    /// the file again.
    /// </summary>
    private Dictionary<string, XmlElement> m_rows = null;

    public void load()
    {
        // This guard lets get_data call load on every request at no cost after the first.
        if (null != m_rows)
            return;

        m_rows = read_table("Data/fighters", "fighter");
    }

    /// <summary>
    /// The fighter with that key, or null (and a warning) when the table has no such row.
    /// </summary>
    public _Fighter get_data(string _key)
    {
        load();

        XmlElement row;
        // The null check comes first because Dictionary.TryGetValue throws on a null key.
        if (null == _key || !m_rows.TryGetValue(_key, out row))
        {
            Debug.LogWarning("FighterInfoLoader: no fighter " + _key);
            return null;
        }

        // The row is parsed anew on each call, so two callers never share one _Fighter or its
        // arrays.
        return parse_fighter(row);
    }

    /// <summary>
    /// Rows of a data file by their "key" attribute.
    /// </summary>
    internal static Dictionary<string, XmlElement> read_table(string _path, string _tag)
    {
        Dictionary<string, XmlElement> rows = new Dictionary<string, XmlElement>();
        XmlDocument doc = load_xml(_path);
        // A missing file gives an empty dictionary rather than null, so callers can look up keys
        // without checking.
        if (null == doc)
            return rows;

        foreach (XmlElement e in doc.GetElementsByTagName(_tag))
        {
            // When two rows share a key, the later one replaces the earlier.
            rows[e.GetAttribute("key")] = e;
        }
        return rows;
    }

    internal static XmlDocument load_xml(string _path)
    {
        TextAsset text = Resources.Load<TextAsset>(_path);
        if (null == text)
        {
            Debug.LogError("data file missing: " + _path);
            return null;
        }

        XmlDocument doc = new XmlDocument();
        // With no resolver, LoadXml does not fetch external DTDs or entities that the text refers
        // to.
        doc.XmlResolver = null;
        // Malformed XML throws here and is not caught.
        doc.LoadXml(text.text);
        return doc;
    }

    /// <summary>
    /// A fighter row: attributes nLife, nRewardGold, nRewardMod, nGrade, giveExp, activeTouch,
    /// isFlying and the skill index lists loop, enter, passive; children stat, growth, info, skill
    /// and trigger. Lists are comma separated, one entry per level.
    /// </summary>
    internal static _Fighter parse_fighter(XmlElement _row)
    {
        _Fighter ft = new _Fighter();
        ft.nLife = int_attr(_row, "nLife", 0);
        ft.nRewardGold = int_attr(_row, "nRewardGold", 0);
        ft.nRewardMod = int_attr(_row, "nRewardMod", 0);
        ft.nGrade = int_attr(_row, "nGrade", 0);

        ft.info.giveExp = int_attr(_row, "giveExp", 0);
        // Only the exact lowercase "true" counts; "True" or "1" reads as false.
        ft.info.activeTouch = _row.GetAttribute("activeTouch") == "true";
        ft.info.isFlying = _row.GetAttribute("isFlying") == "true";
        // ints returns null for a missing or empty attribute, so these skill index arrays may be
        // null.
        ft.info.arrLoopSkill = ints(_row.GetAttribute("loop"));
        ft.info.arrEnterSkill = ints(_row.GetAttribute("enter"));
        ft.info.arrPassiveSkill = ints(_row.GetAttribute("passive"));
        ft.info.dicInfo = new Dictionary<string, string>();

        List<_AgentSkill> skills = new List<_AgentSkill>();
        List<_TriggerParam> triggers = new List<_TriggerParam>();
        // If there are several stat children, the last one wins. If there is none, stat stays null
        // and stat_values falls back to its defaults.
        XmlElement stat = null;
        foreach (XmlNode node in _row.ChildNodes)
        {
            XmlElement e = node as XmlElement;
            if (null == e)
                continue;

            switch (e.Name)
            {
                case "stat": stat = e; break;
                case "growth": ft.growth = float_lists(e); break;
                case "info":
                    foreach (XmlAttribute a in e.Attributes)
                        ft.info.dicInfo[a.Name] = a.Value;
                    break;
                case "skill": skills.Add(parse_skill(e)); break;
                case "trigger": triggers.Add(parse_trigger(e)); break;
            }
        }
        // Skills and triggers keep the order in which they appear in the row.
        ft.info.arrSkills = skills.ToArray();
        ft.info.arrTrigger = triggers.ToArray();

        // Every fighter has the basic stats (0 when the row leaves one out); the magic maximum,
        // accuracy and critical rate only where the row gives them.
        ft.stat.fHp = stat_values(stat, "hp", true);
        ft.stat.fAp = stat_values(stat, "ap", true);
        ft.stat.fApMax = stat_values(stat, "ap_max", true);
        ft.stat.fMap = stat_values(stat, "map", true);
        ft.stat.fMapMax = stat_values(stat, "map_max", false);
        ft.stat.fDp = stat_values(stat, "dp", true);
        ft.stat.fMdp = stat_values(stat, "mdp", true);
        ft.stat.fSpeed = stat_values(stat, "speed", true);
        ft.stat.fMoveRange = stat_values(stat, "move_range", true);
        ft.stat.fAccuracy = stat_values(stat, "accuracy", false);
        ft.stat.fCritical = stat_values(stat, "critical", false);
        return ft;
    }

    static _AgentSkill parse_skill(XmlElement _e)
    {
        _AgentSkill skill = new _AgentSkill();
        skill.execFunc = _e.GetAttribute("execFunc");
        skill.fCoolTime = float_attr(_e, "coolTime", 0f);
        skill.fExecuteDelay = float_attr(_e, "executeDelay", 0f);
        skill.weapon = _e.GetAttribute("weapon");
        // A missing bullet gives null, while a present but empty one gives "".
        skill.bullet = _e.HasAttribute("bullet") ? _e.GetAttribute("bullet") : null;
        skill.rate = ints(_e.GetAttribute("rate"));
        skill.noRateSkill = int_attr(_e, "noRateSkill", 0);
        skill.skillForNoTarget = int_attr(_e, "skillForNoTarget", 0);
        skill.isCritical = _e.GetAttribute("isCritical") == "true";
        skill.funcs = new Dictionary<string, _FuncParam>();
        skill.targets = new Dictionary<string, _TargetParam>();
        skill.growth = new Dictionary<string, float[]>();

        foreach (XmlNode node in _e.ChildNodes)
        {
            XmlElement c = node as XmlElement;
            if (null == c)
                continue;

            if (c.Name == "func")
            {
                _FuncParam func = new _FuncParam();
                // Every attribute except name becomes a comma list: <func name="a" v="1,2"> gives
                // funcs["a"].param["v"] = {"1","2"}.
                func.param = string_lists(c, "name");
                skill.funcs[c.GetAttribute("name")] = func;
            }
            else if (c.Name == "target")
            {
                // A target with "func" overrides the main target for that function only.
                if (c.HasAttribute("func"))
                    skill.targets[c.GetAttribute("func")] = parse_target(c);
                else
                    skill.mainTarget = parse_target(c);
            }
            else if (c.Name == "growth")
            {
                // A growth child replaces the empty default dictionary; a second growth child
                // replaces the first.
                skill.growth = float_lists(c);
            }
        }
        return skill;
    }

    static _TargetParam parse_target(XmlElement _e)
    {
        _TargetParam t = new _TargetParam();
        t.id = _e.GetAttribute("id");
        t.key = _e.GetAttribute("key");
        t.type = strings(_e.GetAttribute("type"));
        // Without nCount the target count is one. Without fRx the value is a single 0.
        t.nCount = ints(_e.GetAttribute("nCount")) ?? new int[] { 1 };
        t.fRx = floats(_e.GetAttribute("fRx")) ?? new float[] { 0f };
        t.isFly = _e.GetAttribute("isFly") == "true";
        t.isGround = _e.GetAttribute("isGround") == "true";
        t.isMove = _e.GetAttribute("isMove") == "true";
        t.isKeepTarget = _e.GetAttribute("isKeepTarget") == "true";
        t.mySide = _e.GetAttribute("mySide") == "true";
        // Any other attribute is a search parameter ("x", "y", "dx", "dy", "tower").
        t.param = string_lists(_e, "func", "id", "key", "type", "nCount", "fRx", "isFly", "isGround", "isMove", "isKeepTarget", "mySide");
        return t;
    }

    static _TriggerParam parse_trigger(XmlElement _e)
    {
        _TriggerParam t = new _TriggerParam();
        t.type = _e.GetAttribute("type");
        t.op = _e.GetAttribute("op");
        t.value = strings(_e.GetAttribute("value"));
        t.nSkill = int_attr(_e, "nSkill", 0);
        t.openLevel = int_attr(_e, "openLevel", 0);
        // A trigger with no count attribute starts with float.MaxValue as its remaining count.
        t.fRemainCount = float_attr(_e, "count", float.MaxValue);
        t.fDelay = float_attr(_e, "delay", 0f);
        t.fCoolTime = floats(_e.GetAttribute("coolTime")) ?? new float[] { 0f };
        t.isLoop = _e.GetAttribute("isLoop") == "true";
        t.isIdle = _e.GetAttribute("isIdle") == "true";
        t.execute = _e.HasAttribute("execute") ? _e.GetAttribute("execute") : null;
        t.param = new Dictionary<string, string>();
        // side is the only extra attribute copied; any other unlisted attribute on a trigger is
        // dropped.
        if (_e.HasAttribute("side"))
            t.param["side"] = _e.GetAttribute("side");
        return t;
    }

    static float[] stat_values(XmlElement _stat, string _name, bool _always)
    {
        // For example, hp="100,120,150" gives {100,120,150}. A missing stat gives {0} when _always
        // is set and null otherwise.
        float[] values = null == _stat ? null : floats(_stat.GetAttribute(_name));
        if (null == values && _always)
            values = new float[] { 0f };
        return values;
    }

    static Dictionary<string, float[]> float_lists(XmlElement _e)
    {
        Dictionary<string, float[]> dic = new Dictionary<string, float[]>();
        foreach (XmlAttribute a in _e.Attributes)
            dic[a.Name] = floats(a.Value);
        return dic;
    }

    static Dictionary<string, string[]> string_lists(XmlElement _e, params string[] _skip)
    {
        Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
        foreach (XmlAttribute a in _e.Attributes)
        {
            // Names in _skip are left out. parse_target uses this to exclude the eleven attributes
            // it reads itself.
            if (System.Array.IndexOf(_skip, a.Name) < 0)
                dic[a.Name] = strings(a.Value);
        }
        return dic;
    }

    internal static string[] strings(string _list)
    {
        // Null or empty input gives null rather than an empty array, which lets callers supply
        // defaults with ??.
        if (string.IsNullOrEmpty(_list))
            return null;
        string[] values = _list.Split(',');
        // Trimming lets lists be written with spaces, as in "1, 2, 3".
        for (int i = 0; i < values.Length; ++i)
            values[i] = values[i].Trim();
        return values;
    }

    internal static float[] floats(string _list)
    {
        string[] s = strings(_list);
        if (null == s)
            return null;
        float[] values = new float[s.Length];
        for (int i = 0; i < s.Length; ++i)
            values[i] = float.Parse(s[i], CultureInfo.InvariantCulture);
        return values;
    }

    internal static int[] ints(string _list)
    {
        string[] s = strings(_list);
        if (null == s)
            return null;
        int[] values = new int[s.Length];
        for (int i = 0; i < s.Length; ++i)
            values[i] = int.Parse(s[i], CultureInfo.InvariantCulture);
        return values;
    }

    internal static int int_attr(XmlElement _e, string _name, int _default)
    {
        // An attribute that is present but empty throws here, whereas ints returns null for an
        // empty string.
        return _e.HasAttribute(_name) ? int.Parse(_e.GetAttribute(_name), CultureInfo.InvariantCulture) : _default;
    }

    internal static float float_attr(XmlElement _e, string _name, float _default)
    {
        return _e.HasAttribute(_name) ? float.Parse(_e.GetAttribute(_name), CultureInfo.InvariantCulture) : _default;
    }
}
