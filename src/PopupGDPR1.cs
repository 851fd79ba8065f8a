/*
 * Shows a consent panel only to players judged to be in one of the listed European countries, and
 * quits the app if they decline. on_check_eu_gdpr does nothing once the eu_gdpr preference is set.
 * Otherwise it finds the region from the device country code or, when that is empty, from a web
 * request, and activates m_root for EU players. isShow stays true while the check runs or the
 * panel is open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PopupGDPR1 : PopupBase
{
	/// <summary>
	/// Set in Awake; null until this object has woken.
	/// </summary>
	private static PopupGDPR1 s_instance = null;
	public static PopupGDPR1 instance() { return s_instance; }

	public GameObject m_root;
	public Button m_btnClose;

	/// <summary>
	/// Lower-case two-letter codes compared against the lower-cased device country code.
	/// </summary>
	private static string[] s_eu = { "gr", "si", "nl", "ie", "dk", "ee", "de", "gb", "lv", "at", "ro", "it", "lu", "cz", "lt", "hr", "mt", "cy", "be", "pt", "bg", "pl", "se", "fr", "es", "fi", "sk", "hu", "is", "no", "li" };

	private bool m_checking = false;
	public bool isShow { get { return m_checking || m_root.activeSelf; } }

	private void Awake()
	{
		s_instance = this;
	}

	void Start()
	{
		m_btnClose.gameObject.SetActive(true);
	}

	void Update()
	{
		if (m_root.activeSelf)
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				on_btn_quit();
			}
		}
	}

	public void on_check_eu_gdpr()
	{
		// A stored non-zero eu_gdpr means consent was already given, so no check runs.
		if (PlayerPrefs.GetInt("eu_gdpr", 0) != 0)
			return;

		m_checking = true;
		StartCoroutine(co_check_eu_gdpr());
	}

	public void on_btn_accept()
	{
		PlayerPrefs.SetInt("eu_gdpr", 1);
		// Saved at once so consent persists even if the app closes right after.
		PlayerPrefs.Save();

		m_root.SetActive(false);
	}

	public void on_btn_quit()
	{
		Application.Quit();
	}

	public void on_btn_learn_more()
	{
		Application.OpenURL("http://gdprinfo.velrovo.net:33364/GdprServer/aosdesc.html");
	}

	IEnumerator co_check_eu_gdpr()
	{
		bool isEU = false;

		string code = Helper.get_country_code();
		if (code == string.Empty)
		{
			const string url = "http://gdprinfo.velrovo.net:33364/GdprServer/euip.aspx";

			UnityWebRequest request = UnityWebRequest.Get(url);
			yield return request.Send();

			// A failed request counts as EU, so the panel is shown; a successful reply counts as
			// EU unless it is exactly "N".
			if (request.isError)
			{
				Debug.Log(request.error);
				isEU = true;
			}
			else
			{

				Debug.Log("EU: " + request.downloadHandler.text);
				string result = request.downloadHandler.text;

				if (result != "N")
				{
					isEU = true;
				}
			}
			request.Dispose();
		}
		else
		{
			code = code.ToLower();
			for (int i = 0; i < s_eu.Length; ++i)
			{
				if (code == s_eu[i])
				{
					isEU = true;
					break;
				}
			}
		}

		if (isEU)
		{
			m_root.SetActive(true);
		}
		// Cleared on every path once the check ends, so isShow then depends only on the panel.
		m_checking = false;
	}
}
