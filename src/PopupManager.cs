using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stack of the open popups of a scene. A popup is found by name under the scene's popup canvas,
/// activated and pushed; curPopup is the top one and changes at once, because callers read it on
/// the next line. A closed popup is deactivated. A popup that hides itself (SetActive(false)) drops
/// out of the stack the next time the stack is read.
/// </summary>
public class PopupManager : MonoBehaviour
{
	private static PopupManager s_instance = null;

	/// <summary>
	/// The manager of the current scene: the one that woke last, else the one on "CanvasPopup", else a
	/// new one, which still finds the popups under "CanvasPopup".
	/// </summary>
	public static PopupManager instance()
	{
		if (!s_instance)
		{
			GameObject canvas = GameObject.Find(POPUP_CANVAS);
			if (canvas)
				s_instance = canvas.GetComponent<PopupManager>();
			if (!s_instance)
				s_instance = new GameObject("PopupManager").AddComponent<PopupManager>();
		}
		return s_instance;
	}

	public const string POPUP_CANVAS = "CanvasPopup";

	private List<GameObject> m_listPopup = new List<GameObject>();

	public GameObject curPopup
	{
		get
		{
			refresh_list();
			return m_listPopup.Count > 0 ? m_listPopup[m_listPopup.Count - 1] : null;
		}
	}

	void Awake()
	{
		s_instance = this;
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_instance = null;
	}

	public bool is_show_popup()
	{
		return curPopup != null;
	}

	public void on_add_popup(string _name)
	{
		GameObject popup = find_popup(_name);
		if (null == popup)
		{
			Debug.LogWarning("PopupManager: no popup named " + _name);
			return;
		}

		on_add_popup(popup);
	}

	public void on_add_popup(GameObject _popup)
	{
		if (null == _popup)
			return;

		refresh_list();
		// A popup opened again is moved to the top instead of being pushed twice.
		m_listPopup.Remove(_popup);
		m_listPopup.Add(_popup);
		_popup.SetActive(true);
	}

	/// <summary>
	/// Closes the top popup and opens _name in its place.
	/// </summary>
	public void on_popnadd_popup(string _name)
	{
		close_top(false);
		on_add_popup(_name);
	}

	/// <summary>
	/// Closes every popup, then opens _name alone.
	/// </summary>
	public void on_show_popup_single(string _name)
	{
		close_all(false);
		on_add_popup(_name);
	}

	/// <summary>
	/// Closes the top popup. The back key calls it with no argument (_esc true); buttons inside the
	/// popups pass false.
	/// </summary>
	public void on_close_one_popup(bool _esc = true)
	{
		close_top(_esc);
	}

	public void on_close_all_popup()
	{
		close_all(false);
	}

	/// <summary>
	/// Closes one given popup wherever it sits in the stack (a message box closed by its own button).
	/// </summary>
	public void on_close_popup(GameObject _popup)
	{
		refresh_list();
		bool stacked = m_listPopup.Remove(_popup);
		hide(_popup);
		if (stacked)
			on_closed(false);
	}

	/// <summary>
	/// A popup of this scene by name: under this manager's canvas first, then under "CanvasPopup",
	/// then any active object with that name. Inactive popups are found under the canvases.
	/// </summary>
	public GameObject find_popup(string _name)
	{
		foreach (Transform root in popup_roots())
		{
			Transform t = find_child(root, _name);
			if (t)
				return t.gameObject;
		}

		return GameObject.Find(_name);
	}

	/// <summary>
	/// The first popup of type T under the popup canvases, active or not.
	/// </summary>
	public T find_popup<T>() where T : Component
	{
		foreach (Transform root in popup_roots())
		{
			T popup = root.GetComponentInChildren<T>(true);
			if (popup)
				return popup;
		}

		return null;
	}

	private List<Transform> popup_roots()
	{
		List<Transform> roots = new List<Transform>();
		roots.Add(transform.root);
		GameObject canvas = GameObject.Find(POPUP_CANVAS);
		if (canvas && !roots.Contains(canvas.transform))
			roots.Add(canvas.transform);
		return roots;
	}

	/// <summary>
	/// Breadth first, so a popup directly under the canvas wins over a deeper object with the same
	/// name.
	/// </summary>
	private static Transform find_child(Transform _root, string _name)
	{
		Queue<Transform> queue = new Queue<Transform>();
		queue.Enqueue(_root);
		while (queue.Count > 0)
		{
			Transform t = queue.Dequeue();
			if (t != _root && t.name == _name)
				return t;
			for (int i = 0; i < t.childCount; ++i)
				queue.Enqueue(t.GetChild(i));
		}
		return null;
	}

	private void refresh_list()
	{
		m_listPopup.RemoveAll(p => !p || !p.activeSelf);
	}

	private void close_top(bool _esc)
	{
		refresh_list();
		if (m_listPopup.Count == 0)
			return;

		GameObject popup = m_listPopup[m_listPopup.Count - 1];
		m_listPopup.RemoveAt(m_listPopup.Count - 1);
		hide(popup);
		on_closed(_esc);
	}

	private void close_all(bool _esc)
	{
		refresh_list();
		if (m_listPopup.Count == 0)
			return;

		while (m_listPopup.Count > 0)
		{
			GameObject popup = m_listPopup[m_listPopup.Count - 1];
			m_listPopup.RemoveAt(m_listPopup.Count - 1);
			hide(popup);
		}
		on_closed(_esc);
	}

	private static void hide(GameObject _popup)
	{
		if (!_popup)
			return;

		PopupBase popupBase = _popup.GetComponent<PopupBase>();
		if (popupBase)
			popupBase.close_all_child();
		_popup.SetActive(false);
	}

	/// <summary>
	/// In the battle scene, the last popup closing hands the touches back: ScenePlay.hide_popup
	/// re-enables the skill buttons and hides the popup X button, and with the back key also drops the
	/// selected tower and touch mode.
	/// </summary>
	private void on_closed(bool _esc)
	{
		if (m_listPopup.Count > 0)
			return;

		KgGameLogic logic = KgGameLogic.instance();
		if (logic && logic.m_scenePlay)
			logic.m_scenePlay.hide_popup(_esc);
	}
}
