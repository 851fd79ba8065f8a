/*
 * Fetches a cross-promotion list from a server, keeps the entries that pass its filters in
 * m_listFile, and caches each entry's image under Application.persistentDataPath. setCrossKind
 * must run first: it sets the image extension, size key and OS key, resets state and starts
 * co_request, whose response feeds the parser. The parser and LoadImage share m_loadingCount and
 * m_loadedCount, and isCrossOn turns true only once every accepted image is on disk. getCrossIndex
 * and nextCrossIndex then rotate through the list with a PlayerPrefs counter that persists across
 * launches.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class CpManager : StaticObject
{
    ///////////////////////////////////////////////////////////
    // instance part
    private static CpManager s_instance;
    private static bool s_appIsQuitting = false;

    public static CpManager instance()
	{
		// After OnDestroy sets the quitting flag, callers get null rather than spawning a fresh
		// object during shutdown.
		if (s_appIsQuitting) 
		{
			return null;
		}

		// Created lazily on first use: a new GameObject with this component attached becomes the
		// single shared instance.
		if (null == s_instance) 
		{
            GameObject obj = new GameObject();
            obj.name = "CpManager";
			s_instance = (CpManager)obj.AddComponent(typeof(CpManager));
		}

		return s_instance;
	}

	void Awake()
	{
        // awake play code
        _Awake();
    }

	void OnDestroy()
	{
		s_appIsQuitting = true;
	}
    ///////////////////////////////////////////////////////////

    ///////////////////////////////////////////////////////////
    // const info
    private const string BASE_URL = "http://cross.example/ExtNotify/ExtNotify.aspx";

    private const string K_OS = "os";
    private const string K_APPID = "id";
    private const string K_COUNTRY = "country";
    private const string K_SCREEN = "screen";

    /// <summary>
    /// The string "empty" doubles as the marker for a missing country list, app id or image URL in
    /// the parsers.
    /// </summary>
    private const string COUNTRY_UNKNOWN = "empty";
    private const string OS_UNKNOWN = "empty";
    private const string IMGSIZE_UNKNOWN = "empty";
    ///////////////////////////////////////////////////////////

    ///////////////////////////////////////////////////////////
    // json data
    public string m_coutry;
    public string m_os;
    public string m_appID;
    public string m_screen;
    public string m_imgExt;
    public string m_imgSize;

    /// <summary>
    /// When isCrossPush is true, PopupCrossPromotion skips showing the image; isCrossOn gates the
    /// popup and is set once all images are cached.
    /// </summary>
    public bool isCrossPush = false;
    public bool isCrossOn = false;

    /// <summary>
    /// m_startIndex is the 0-based default rotation index, and setCrossJson is the only code that
    /// sets it.
    /// </summary>
    public int m_startIndex = 0;
    public int m_playCount;

    public List<_CpAppData> m_listFile = new List<_CpAppData>(); // downloaded file list

    /// <summary>
    /// m_loadingCount counts accepted entries in the current parse; m_loadedCount counts those
    /// whose image file already exists or has finished downloading.
    /// </summary>
    private bool bDownLoadOn = false;
    private int m_loadingCount = 0;
    private int m_loadedCount = 0;

    public void setCrossKind(string _screen, string _imgExt, string _imgSize)
    {
        m_screen = _screen;
        m_imgExt = _imgExt;
        m_imgSize = _imgSize;

        m_coutry = Helper.get_country_code();
        // m_os is the JSON key under which setCrossJson finds each package's app id.
        m_os = "AOS_PACKAGE";

        {
            m_appID = "com.velrovo.hdking";
        }

        // State is reset before the request, so isCrossOn stays false until the new response has
        // been processed.
        isCrossPush = false;
        isCrossOn = false;
        m_listFile.Clear();

        setCrossCDNEnable(true);

        StartCoroutine(co_request());
    }

    /// <summary>
    /// The query string is built synchronously when the coroutine starts; at startup this happens
    /// before the start scene writes the country preference, so a first launch sends "empty" as the
    /// country.
    /// </summary>
    System.Collections.IEnumerator co_request()
    {
        // setting up the request string.
        string url = BASE_URL;
        url += "?" + K_OS + "=" + "aos";
        url += "&" + K_APPID + "=" + m_appID;
        url += "&" + K_COUNTRY + "=" + PlayerPrefs.GetString("country", COUNTRY_UNKNOWN);
        url += "&" + K_SCREEN + "=" + m_screen;

        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.Send();

        // A failed request only logs, so m_listFile stays empty and isCrossOn stays false.
        if (request.isError)
        {
            Debug.Log(request.error);
        }
        else
        {
            Debug.Log(request.downloadHandler.text);
            setCrossCDNJson(request.downloadHandler.text);
        }
        request.Dispose();
    }

    /// <summary>
    /// Parses the PACKAGE format: a response whose DENY_APPID list contains this app's id yields no
    /// entries, and each package is filtered by own-app and country rules before its image is
    /// queued.
    /// </summary>
    private void setCrossJson(string str_json)
    {
        JsonData head_data = JSONParser.Read(str_json);
        if (head_data.Count <= 0)
        {
            Debug.LogError("json parse error");
            return;
        }

        string denyApp = head_data["DENY_APPID"].ToString();

        bool isApp = (!denyApp.Equals(COUNTRY_UNKNOWN) || !string.IsNullOrEmpty(denyApp));
        if (isApp)
        {
            string[] splitDenyApp = denyApp.Split('|');

            foreach (string strTemp in splitDenyApp)
            {
                if (strTemp.Equals(m_appID))
                {
                    return;
                }
            }
        }

        // START_PLAY_COUNT is 1-based, so 3 becomes index 2.
        m_startIndex = Convert.ToInt32(head_data["START_PLAY_COUNT"].ToString()) - 1;
        m_playCount = Convert.ToInt32(head_data["EXEC_PLAY_COUNT"].ToString());

        m_loadingCount = 0;
        m_loadedCount = 0;

        JsonData args = head_data["PACKAGE"];
        for (int i = 0, cnt = args.Count; i < cnt; i++)
        {
            JsonData tempData = args[i];

            string strVersion = tempData[m_os].ToString();
            if (string.IsNullOrEmpty(strVersion))
            {
                strVersion = string.Format("{0}", OS_UNKNOWN);
            }

            // The app never promotes itself.
            if (m_appID.Equals(strVersion))
            {
                continue;
            }

            string allowContry = tempData["ALLOW_CONTRY_CODE"].ToString();
            string[] splitAllowContry = allowContry.Split('|');

            string denyContry = tempData["DENY_CONTRY_CODE"].ToString();
            string[] splitDenyContry = denyContry.Split('|');

            // A list of "empty", blank or "all" means no restriction on that side.
            bool isAllow = !(allowContry.Equals(COUNTRY_UNKNOWN) || string.IsNullOrEmpty(allowContry) || allowContry.Equals("all"));
            bool isDeny = !(denyContry.Equals(COUNTRY_UNKNOWN) || string.IsNullOrEmpty(denyContry) || denyContry.Equals("all"));

            // With no known device country, any package that has a country restriction is skipped.
            if (m_coutry == string.Empty && (isAllow || isDeny))
            {
                continue;
            }

            bool isContinue = false;

            // An allow list wins over a deny list, and only the first two characters are compared.
            // For country "kr": allow "us|kr" keeps the package, deny "kr" skips it, and allow
            // "us" skips it whatever the deny list says.
            if (isAllow)
            {
                isContinue = true;
                for (int j = 0; j < splitAllowContry.Length; j++)
                {
                    string strTemp = splitAllowContry[j];
                    if (string.Compare(m_coutry, 0, strTemp, 0, 2) == 0)
                    {
                        isContinue = false;
                    }
                }
            }
            else if (isDeny)
            {
                isContinue = false;
                for (int j = 0; j < splitDenyContry.Length; j++)
                {
                    string strTemp = splitDenyContry[j];
                    if (string.Compare(m_coutry, 0, strTemp, 0, 2) == 0)
                    {
                        isContinue = true;
                    }
                }
            }

            if (isContinue)
            {
                continue;
            }

            // m_imgSize names the JSON field holding the image URL without its extension.
            string strURL = tempData[m_imgSize].ToString();
            if (string.IsNullOrEmpty(strURL))
            {
                strURL = string.Format("{0}", IMGSIZE_UNKNOWN);
            }

            if (this.getCrossCDNEnable() && !strURL.Equals(IMGSIZE_UNKNOWN) && !strVersion.Equals(OS_UNKNOWN))
            {
                strURL = string.Format("{0}.{1}", strURL, m_imgExt);

                _CpAppData tempApp = new _CpAppData();
                tempApp.m_app = strVersion;
                tempApp.m_url = strURL;

                m_listFile.Add(tempApp);

                // strFileName keeps its leading slash, so this path matches the one LoadImage
                // writes with an explicit slash.
                string strFileName = strURL.Substring(strURL.LastIndexOf("/"));
                string strFilePath = null;
                strFilePath = string.Format("{0}{1}", Application.persistentDataPath, strFileName);

                // Every accepted entry counts as loading; files already cached count as loaded at
                // once, and the rest are downloaded.
                m_loadingCount++;
                if (File.Exists(strFilePath))
                {
                    m_loadedCount++;
                }
                else
                {
                    StartCoroutine(LoadImage(strURL));
                }
            }
        }

        // isCrossOn turns true here only when nothing had to be downloaded; otherwise the last
        // LoadImage to finish sets it.
        if (m_loadingCount > 0 && m_loadingCount == m_loadedCount)
        {
            this.isCrossOn = true;
        }

        return;
    }

    /// <summary>
    /// Parses the response co_request fetches: notilistcnt must be positive, and each notilist item
    /// with a url and an id becomes an entry. The id is the store package id PopupCrossPromotion
    /// opens. Entries are appended, and only setCrossKind empties m_listFile.
    /// </summary>
    private void setCrossCDNJson(string str_json)
    {
        JsonData head_data = JSONParser.Read(str_json);
        if (head_data.Count <= 0)
        {
            Debug.LogError("json parse error");
            return;
        }

        int cnt = int.Parse(head_data["notilistcnt"].ToString());
        if (cnt <= 0)
        {
            return;
        }


        m_loadingCount = 0;
        m_loadedCount = 0;

        JsonData args = head_data["notilist"];
        for (int i = 0, argsCnt = args.Count; i < argsCnt; i++)
        {
            JsonData tempData = args[i];

            string strURL = tempData["url"].ToString();
            if (string.IsNullOrEmpty(strURL))
            {
                strURL = string.Format("{0}", IMGSIZE_UNKNOWN);
            }

            string strID = tempData["id"].ToString();
            if( string.IsNullOrEmpty(strID))
            {
                strID = string.Format("{0}", OS_UNKNOWN);
            }

            if (this.getCrossCDNEnable() && !strURL.Equals(IMGSIZE_UNKNOWN) && !strID.Equals(OS_UNKNOWN))
            {
                strURL = string.Format("{0}.{1}", strURL, m_imgExt);

                _CpAppData tempApp = new _CpAppData();
                tempApp.m_app = strID;
                tempApp.m_url = strURL;

                m_listFile.Add(tempApp);

                string strFileName = strURL.Substring(strURL.LastIndexOf("/"));
                string strFilePath = null;
                strFilePath = string.Format("{0}{1}", Application.persistentDataPath, strFileName);

                m_loadingCount++;
                if (File.Exists(strFilePath))
                {
                    m_loadedCount++;
                }
                else
                {
                    StartCoroutine(LoadImage(strURL));
                }
            }
        }

        if (m_loadingCount > 0 && m_loadingCount == m_loadedCount)
        {
            this.isCrossOn = true;
        }

        return;
    }



    private bool getCrossCDNEnable()
    {
        return bDownLoadOn;
    }

    /// <summary>
    /// Disabling also withdraws isCrossOn so the popup stops showing, and the parsers accept no new
    /// entries while disabled.
    /// </summary>
    public void setCrossCDNEnable(bool val)
    {
        bDownLoadOn = val;

        if (!val)
        {
            this.isCrossOn = false;
        }
    }

    /// <summary>
    /// Returns the stored counter, or m_startIndex before one is stored, wrapped by the list size:
    /// 5 with 3 entries gives 2. PopupCrossPromotion calls it only after checking isCrossOn, which
    /// needs at least one entry.
    /// </summary>
    public int getCrossIndex()
    {
        int tempIndex = PlayerPrefs.GetInt("CrossPromotionIndex", m_startIndex);
        return tempIndex % m_listFile.Count;
    }

    /// <summary>
    /// Stores the wrapped index plus one: with 3 entries, index 2 stores 3, which reads back as 0.
    /// </summary>
    public void nextCrossIndex()
    {
        int tempIndex = getCrossIndex();
        tempIndex++;
        PlayerPrefs.SetInt("CrossPromotionIndex", tempIndex);
    }

    private IEnumerator LoadImage(string url)
    {
        // Names that are empty or contain path separators or invalid characters are not
        // downloaded, which also leaves m_loadedCount short.
        string fileName = url.Substring(url.LastIndexOf('/') + 1);
        if (fileName.Length == 0 || fileName != Path.GetFileName(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            yield break;

        WWW www = new WWW(url);
        yield return www;

        // An empty or failed download (an error page too) leaves m_loadedCount short, so isCrossOn
        // stays false for this run.
        if (www.size == 0 || !string.IsNullOrEmpty(www.error))  // ## download fail
        {
            www.Dispose();
            yield break;
        }

        {
            byte[] bytes = www.bytes;
            // Written to the same persistentDataPath file name that the parsers check with
            // File.Exists.
            System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + fileName, bytes);
        }
        www.Dispose();
        www = null;
        // The loaded count goes up a frame after the write, and whichever download finishes last
        // sets isCrossOn.
        yield return null;
        m_loadedCount++;
        if (m_loadingCount == m_loadedCount)
        {
            this.isCrossOn = true;
        }
    }
}
