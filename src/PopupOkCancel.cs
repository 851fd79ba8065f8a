using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The scene's message box. show_msg_popup opens it through PopupManager under the name the caller
/// gives, so PopupManager.curPopup.name and getName() return that name while it is shown. OK closes
/// it, runs the caller's action and sends "on_popup_closed_ok" to the caller; Cancel only closes.
/// </summary>
public class PopupOkCancel : PopupBase
{
	private static PopupOkCancel s_instance = null;

	/// <summary>
	/// The box of the current scene, found among the popups even while it is inactive. With none in
	/// the scene a bare one is made under the popup canvas.
	/// </summary>
	public static PopupOkCancel instance()
	{
		if (!s_instance)
		{
			PopupManager manager = PopupManager.instance();
			s_instance = manager.find_popup<PopupOkCancel>();
			if (!s_instance)
			{
				GameObject go = new GameObject("popupOkCancel");
				go.transform.SetParent(manager.transform, false);
				go.SetActive(false);
				s_instance = go.AddComponent<PopupOkCancel>();
			}
		}
		return s_instance;
	}

	public Text m_txtMessage;
	public Button m_btnOk;
	public Button m_btnCancel;

	private string m_name = string.Empty;
	private GameObject m_caller = null;
	private UnityAction m_onOk = null;

	void Awake()
	{
		s_instance = this;
	}

	public string getName()
	{
		return m_name;
	}

	public void show_msg_popup(string _message, GameObject _caller, bool _withCancel, string _popupName, UnityAction _onOk = null)
	{
		m_name = _popupName;
		m_caller = _caller;
		m_onOk = _onOk;

		if (m_txtMessage)
			m_txtMessage.text = _message;
		if (m_btnCancel)
			m_btnCancel.gameObject.SetActive(_withCancel);

		gameObject.name = _popupName;
		PopupManager.instance().on_add_popup(gameObject);
	}

	/// <summary>
	/// The box closes first, so a popup the action opens stays on top.
	/// </summary>
	public void on_btn_ok()
	{
		UnityAction onOk = m_onOk;
		GameObject caller = m_caller;
		m_onOk = null;
		m_caller = null;

		PopupManager.instance().on_close_popup(gameObject);

		if (null != onOk)
			onOk();

		if (caller)
			caller.SendMessage("on_popup_closed_ok", SendMessageOptions.DontRequireReceiver);
	}

	public void on_btn_cancel()
	{
		m_onOk = null;
		m_caller = null;

		PopupManager.instance().on_close_popup(gameObject);
	}
}
