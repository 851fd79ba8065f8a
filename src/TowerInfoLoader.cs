using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The tower table (Data/towers.xml), one row per tower key and grade: "AT_1".."AT_6" (archer),
/// "BT_n" (barrack), "CT_n" (cannon), "MT_n" (magic). Rows have the fighter format (see
/// FighterInfoLoader) with nGrade and the build price in info "price".
/// </summary>
public class TowerInfoLoader
{
    private static TowerInfoLoader s_instance = null;

    public static TowerInfoLoader instance()
    {
        if (null == s_instance)
        {
            s_instance = new TowerInfoLoader();
        }
        return s_instance;
    }

    private Dictionary<string, XmlElement> m_rows = null;

    public void load()
    {
        if (null != m_rows)
            return;

        m_rows = FighterInfoLoader.read_table("Data/towers", "tower");
    }

    /// <summary>
    /// A fresh copy of the tower's row, or null (and a warning) for an unknown key.
    /// </summary>
    public _Fighter get_data(string _key)
    {
        load();

        XmlElement row;
        if (null == _key || !m_rows.TryGetValue(_key, out row))
        {
            Debug.LogWarning("TowerInfoLoader: no tower " + _key);
            return null;
        }

        return FighterInfoLoader.parse_fighter(row);
    }
}
