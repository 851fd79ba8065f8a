using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

/// <summary>
/// Asks the game server for the latest app version. m_try is true while a check runs and m_network
/// tells whether the last check reached the server (the options' cloud buttons need it). When a newer
/// version exists, check_update opens this popup through PopupManager.
/// </summary>
public class PopupUpdateApp : PopupBase
{
	private static PopupUpdateApp s_instance = null;

	/// <summary>
	/// The update popup of the current scene, inactive ones included; null in a scene without one.
	/// </summary>
	public static PopupUpdateApp instance()
	{
		if (!s_instance)
			s_instance = PopupManager.instance().find_popup<PopupUpdateApp>();
		return s_instance;
	}

	public static bool m_try = false;
	public static bool m_network = false;

	/// <summary>Answers the latest version as plain text, e.g. "1.0.3".</summary>
	public string m_url = "http://www.gameserver.example/version.php";
	/// <summary>Store page opened by the update button.</summary>
	public string m_storeUrl = string.Empty;

	void Awake()
	{
		s_instance = this;
	}

	public void check_update(UnityAction _callback)
	{
		start_check(true, _callback);
	}

	/// <summary>
	/// The same check without opening the popup: it only refreshes m_network.
	/// </summary>
	public void check_update_reward()
	{
		start_check(false, null);
	}

	private void start_check(bool _show, UnityAction _callback)
	{
		m_try = true;
		// The popup itself is usually inactive, so the request runs on the scene's popup manager.
		PopupManager.instance().StartCoroutine(co_check(_show, _callback));
	}

	IEnumerator co_check(bool _show, UnityAction _callback)
	{
		UnityWebRequest request = UnityWebRequest.Get(m_url);
		yield return request.Send();

		if (request.isError)
		{
			Debug.Log(request.error);
			m_network = false;
		}
		else
		{
			m_network = true;
			if (_show && is_newer(request.downloadHandler.text.Trim(), CurrentBundleVersion.version))
			{
				PopupManager.instance().on_add_popup(gameObject);
			}
		}

		m_try = false;

		if (null != _callback)
			_callback();
	}

	/// <summary>
	/// Compares dotted versions number by number: "1.0.10" is newer than "1.0.9".
	/// </summary>
	static bool is_newer(string _latest, string _current)
	{
		System.Version latest, current;
		if (!System.Version.TryParse(_latest, out latest) || !System.Version.TryParse(_current, out current))
			return false;
		return latest > current;
	}

	public void on_btn_update()
	{
		if (!string.IsNullOrEmpty(m_storeUrl))
			Application.OpenURL(m_storeUrl);
	}

	public void on_btn_close()
	{
		PopupManager.instance().on_close_popup(gameObject);
	}
}
