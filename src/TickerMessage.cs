using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Short on-screen messages ("not enough gems", "ad failed", item used). Texts queue up and each is
/// shown for m_showTime seconds, one after another.
/// </summary>
public class TickerMessage : MonoBehaviour
{
	private static TickerMessage s_instance = null;

	/// <summary>
	/// The ticker of the current scene; a bare one is made when the scene has none.
	/// </summary>
	public static TickerMessage instance()
	{
		if (!s_instance)
			s_instance = new GameObject("TickerMessage").AddComponent<TickerMessage>();
		return s_instance;
	}

	public GameObject m_root;
	public Text m_text;
	public float m_showTime = 2.0f;

	private Queue<string> m_queue = new Queue<string>();
	private bool m_showing = false;

	void Awake()
	{
		s_instance = this;
		if (m_root)
			m_root.SetActive(false);
	}

	void OnDisable()
	{
		m_showing = false;
	}

	public void add_text(string _text)
	{
		m_queue.Enqueue(_text);
		if (!m_showing && isActiveAndEnabled)
			StartCoroutine(co_show());
	}

	IEnumerator co_show()
	{
		m_showing = true;
		while (m_queue.Count > 0)
		{
			string text = m_queue.Dequeue();
			Debug.Log("ticker: " + text);
			if (m_text)
				m_text.text = text;
			if (m_root)
				m_root.SetActive(true);

			yield return new WaitForSeconds(m_showTime);
		}

		if (m_root)
			m_root.SetActive(false);
		m_showing = false;
	}
}
