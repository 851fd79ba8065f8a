/*
 * Loads every localized string for one language from an encrypted XML resource into a dictionary
 * keyed by text id. Awake turns the language index stored in Globals into a two-letter code and
 * calls init. set_language writes a new index back to Globals and reloads the same way. get_string
 * and the item lookups then read only from m_localTexts. get_item_name and get_item_desc build
 * keys from an item type and id. instance() creates a GameObject hosting the component on first
 * use, and returns null once OnDestroy has run.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class LocalTextLoader : StaticObject
{// Not Singleton
    /// <summary>
    /// The first call creates a GameObject named "LocalTextLoader" and adds this component, which
    /// runs Awake and loads the texts. Later calls return the same object. After OnDestroy it
    /// returns null instead of creating a new one during shutdown.
    /// </summary>
    public static LocalTextLoader instance() { if (s_appIsQuitting) { return null; } if (null == s_instance) { var go = new GameObject(); go.name = "LocalTextLoader"; s_instance = go.AddComponent(typeof(LocalTextLoader)) as LocalTextLoader; } return s_instance as LocalTextLoader; }
    private static LocalTextLoader s_instance = null;
    /// <summary>
    /// Set only by OnDestroy, and never reset.
    /// </summary>
    private static bool s_appIsQuitting = false;

    [HideInInspector]
    public Dictionary<string, _LocalText> m_localTexts = new Dictionary<string, _LocalText>();

    public string m_language { get; private set; }

    void Awake()
    {
        _Awake();

        // The dictionary is cleared only here. Reloads through set_language overwrite entries by
        // id but keep ids the new load lacks.
        m_localTexts.Clear();

        m_language = string.Empty;
        // Only the seven listed languages get their own code; every other SystemLanguage value,
        // including an unset index cast to the enum, loads the "en" attribute.
        switch ((SystemLanguage)Globals.instance().selectedLanguage)
        {
            case SystemLanguage.Korean:
                m_language = "ko";
                break;
            case SystemLanguage.Chinese:
                m_language = "zh";
                break;
            case SystemLanguage.Japanese:
                m_language = "ja";
                break;
            case SystemLanguage.German:
                m_language = "de";
                break;
            case SystemLanguage.Italian:
                m_language = "it";
                break;
            case SystemLanguage.Spanish:
                m_language = "es";
                break;
            case SystemLanguage.Russian:
                m_language = "ru";
                break;
            default:
                m_language = "en";
                break;
        }

        init(m_language);
    }

    void OnDestroy()
    {
        s_appIsQuitting = true;
    }

    void init(string _lang)
    {
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, LoadXml fetches no external DTDs or entities.
        xmlDoc.XmlResolver = null;

        // 통합파일 로딩
        xmlDoc.LoadXml(Helper.getTextFromEncryptedResource("common/Data/localText", "localText"));

        XmlNodeList nodeList = xmlDoc.GetElementsByTagName("text");

        // Each <text> element becomes one entry. An element with no "id" attribute is stored under
        // the empty-string key, and a repeated id keeps the last element read.
        for (int nIndex = 0; nIndex < nodeList.Count; nIndex++)
        {
            _LocalText tempLocalText = new _LocalText();
            string strId = string.Empty;

            XmlNode valueNode = nodeList[nIndex];
            XmlAttributeCollection av = valueNode.Attributes;
            for (int j = 0; j < av.Count; j++)
            {
                XmlAttribute xmlNodeTemp = av[j];
                if (xmlNodeTemp.Name == m_language)
                {
                    // Runs after the attribute's own XML decoding, so it also undoes a second
                    // level of escaping. The literal two characters backslash-n become a newline,
                    // and "&amp;" is handled before "&lt;", so "&amp;lt;" ends as "<".
                    tempLocalText.strText = xmlNodeTemp.InnerText.Replace("\\n", "\n").Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"");
                }
                else if (xmlNodeTemp.Name == "id")
                {
                    strId = xmlNodeTemp.InnerText;
                }
            }

            // An element without the current language attribute still gets an entry, holding
            // whatever strText a new _LocalText starts with.
            m_localTexts[strId] = tempLocalText;
        }
    }

    /// <summary>
    /// Persists the choice in Globals before reloading, so the next Awake maps the same language.
    /// The code mapping matches Awake's switch.
    /// </summary>
    public void set_language(SystemLanguage _lang)
    {
        Globals.instance().selectedLanguage = (int)_lang;

        m_language = string.Empty;
        switch (_lang)
        {
            case SystemLanguage.Korean:
                m_language = "ko";
                break;
            case SystemLanguage.Chinese:
                m_language = "zh";
                break;
            case SystemLanguage.Japanese:
                m_language = "ja";
                break;
            case SystemLanguage.German:
                m_language = "de";
                break;
            case SystemLanguage.Italian:
                m_language = "it";
                break;
            case SystemLanguage.Spanish:
                m_language = "es";
                break;
            case SystemLanguage.Russian:
                m_language = "ru";
                break;
            default:
                m_language = "en";
                break;
        }

        init(m_language);
    }

    public string get_string(string strKey)
    {
        // Unknown keys give an empty string rather than throwing.
        if (!m_localTexts.ContainsKey(strKey))
        {
            return string.Empty;
        }

        return m_localTexts[strKey].strText;
    }

    public string get_item_name(string _id, string _type)
    {
        // _type is reused to hold the lookup key. For example, ("7", "Hero") looks up
        // "hero7.name", and ("7", "Cash") ignores the id and looks up "ui_gem".
        switch (_type)
        {
            case "Hero":
                _type = "hero" + _id + ".name";
                break;
            case "Mercenary":
                _type = "Mercenary" + _id + ".name";
                break;
            case "Monster":
                _type = "mon" + _id + ".name";
                break;
            case "Hon":
            case "HonPiece":
                _type = "mon" + _id + ".name";
                // Hon and HonPiece read "ui_hon" with the indexer, so that key must exist. For id
                // "3", the result is the ui_hon text alone or "<ui_hon>: <mon3.name>".
                if (!m_localTexts.ContainsKey(_type))
                {
                    return m_localTexts["ui_hon"].strText;
                }
                return m_localTexts["ui_hon"].strText + ": " + m_localTexts[_type].strText;
            case "Pet":
                _type = "pet" + _id + ".name";
                break;
            case "Cash":
                _type = "ui_gem";
                break;
            case "Gold":
                _type = "ui_gold";
                break;
            case "InGame":
                _type = "InGame.name" + _id;
                break;
            default:
                // Other types try the bare type+id key first, then the same key with ".name"
                // appended. For example, ("5", "Item") tries "Item5", then "Item5.name".
                _type = _type + _id;
                if (m_localTexts.ContainsKey(_type))
                {
                    return m_localTexts[_type].strText;
                }
                else
                {
                    _type = _type + ".name";
                }
                break;
        }

        if (!m_localTexts.ContainsKey(_type))
        {
            return string.Empty;
        }

        return m_localTexts[_type].strText;
    }

    public string get_item_desc(string _id, string _type)
    {
        switch (_type)
        {
            case "Hero":
                _type = "hero" + _id + ".desc";
                break;
            case "Mercenary":
                _type = "Mercenary" + _id + ".desc";
                break;
            case "Monster":
            // Hon shares the monster description, while HonPiece falls to the default branch and
            // looks up "HonPiece"+id.
            case "Hon":
                _type = "mon" + _id + ".desc";
                break;
            case "Pet":
                _type = "pet" + _id + ".desc";
                break;
            default:
                _type = _type + _id;
                if (m_localTexts.ContainsKey(_type))
                {
                    return m_localTexts[_type].strText;
                }
                else
                {
                    _type = _type + ".desc";
                }
                break;
        }

        if (!m_localTexts.ContainsKey(_type))
        {
            return string.Empty;
        }

        return m_localTexts[_type].strText;
    }
}
