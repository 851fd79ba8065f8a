using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every popup. It declares no Awake/Start/OnEnable/OnDisable/Update/on_btn_close, so each
/// popup keeps its own. A popup may open sub-panels inside itself with on_show_child; on_close_child
/// hides the one shown last.
/// </summary>
public class PopupBase : MonoBehaviour
{
	private List<GameObject> m_listChild = new List<GameObject>();

	public void on_show_child(GameObject _child)
	{
		if (null == _child)
			return;

		// A panel shown again moves to the top, so it is the next one on_close_child hides.
		m_listChild.Remove(_child);
		m_listChild.Add(_child);
		_child.SetActive(true);
	}

	public void on_close_child()
	{
		// Panels that were hidden some other way, or destroyed, are skipped.
		while (m_listChild.Count > 0)
		{
			GameObject child = m_listChild[m_listChild.Count - 1];
			m_listChild.RemoveAt(m_listChild.Count - 1);
			if (child && child.activeSelf)
			{
				child.SetActive(false);
				return;
			}
		}
	}

	/// <summary>
	/// Hides every open sub-panel; PopupManager calls it when the popup closes, so the popup opens
	/// again on its main page.
	/// </summary>
	public void close_all_child()
	{
		while (m_listChild.Count > 0)
			on_close_child();
	}
}
