using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The map select table (Data/mapselect.xml, one &lt;stage id="..."/&gt; per stage), loaded on
/// first use.
/// </summary>
public class MapSelectInfoLoader
{
    private static MapSelectInfoLoader s_instance = null;

    public static MapSelectInfoLoader instance()
    {
        if (null == s_instance)
        {
            s_instance = new MapSelectInfoLoader();
            s_instance.load();
        }
        return s_instance;
    }

    private Dictionary<int, _MapSelectInfo> m_stages = new Dictionary<int, _MapSelectInfo>();

    void load()
    {
        XmlDocument doc = FighterInfoLoader.load_xml("Data/mapselect");
        if (null == doc)
            return;

        foreach (XmlElement e in doc.GetElementsByTagName("stage"))
        {
            _MapSelectInfo info = new _MapSelectInfo();
            info.id = FighterInfoLoader.int_attr(e, "id", 0);
            m_stages[info.id] = info;
        }
    }

    /// <summary>
    /// The stage's row, or null when the table has none.
    /// </summary>
    public _MapSelectInfo find_stage_by_id(int _stageId)
    {
        _MapSelectInfo info;
        m_stages.TryGetValue(_stageId, out info);
        return info;
    }
}
