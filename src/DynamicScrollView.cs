using System.Collections;
using UnityEngine;

/// <summary>
/// A scrolling list whose rows are copies of one row template: the child the content holds when the
/// list is first built, which is then taken out and kept hidden. initialize_list makes the content
/// hold exactly m_noOfItems rows, in order, each with a ScrollViewItem: rows already there are
/// reused, missing ones are copied from the template and extra ones removed. Callers then fill row i
/// through m_scrollContent.transform.GetChild(i). The scroll position is kept as a fraction, 0 = first
/// row, 1 = last row.
/// </summary>
public class DynamicScrollView : MonoBehaviour
{
	public GameObject m_scrollContent;
	public bool m_vertical = true;
	/// <summary>Row length along the scroll direction, spacing included.</summary>
	public float m_itemSize = 100.0f;

	[HideInInspector] public int m_noOfItems = 0;

	private GameObject m_template = null;
	private float m_position = 0.0f;
	private Coroutine m_coMove = null;

	/// <summary>
	/// _reset puts the view back on the first row (the callers that keep their place read
	/// get_position first and set it again after).
	/// </summary>
	public void initialize_list(bool _reset = true)
	{
		if (null == m_scrollContent)
			return;

		Transform content = m_scrollContent.transform;
		take_template(content);

		int count = Mathf.Max(0, m_noOfItems);
		for (int i = 0; i < count; ++i)
		{
			Transform row;
			if (i < content.childCount)
			{
				row = content.GetChild(i);
			}
			else if (m_template)
			{
				row = Instantiate(m_template, content, false).transform;
			}
			else
			{
				row = new GameObject().transform;
				row.SetParent(content, false);
			}

			row.gameObject.name = "item" + i;
			if (null == row.GetComponent<ScrollViewItem>())
				row.gameObject.AddComponent<ScrollViewItem>();
			row.localPosition = m_vertical ? new Vector3(0.0f, -i * m_itemSize) : new Vector3(i * m_itemSize, 0.0f);
			row.gameObject.SetActive(true);
		}

		// Extra rows leave the content at once, so childCount is right on the caller's next line.
		while (content.childCount > count)
		{
			Transform extra = content.GetChild(content.childCount - 1);
			extra.SetParent(null);
			Destroy(extra.gameObject);
		}

		if (_reset)
			set_position(0.0f);
		else
			set_position(m_position);
	}

	public void set_size(float _width, float _height)
	{
		RectTransform rt = transform as RectTransform;
		if (rt)
			rt.sizeDelta = new Vector2(_width, _height);
		apply_position();
	}

	public float get_position()
	{
		return m_position;
	}

	public void set_position(float _position)
	{
		stop_move();
		m_position = Mathf.Clamp(_position, 0.0f, 1.0f);
		apply_position();
	}

	/// <summary>
	/// Scrolls to row _index over _duration seconds.
	/// </summary>
	public void go_position(int _index, float _duration)
	{
		float target = m_noOfItems > 1 ? (float)_index / (m_noOfItems - 1) : 0.0f;
		if (_duration <= 0.0f || !isActiveAndEnabled)
		{
			set_position(target);
			return;
		}

		stop_move();
		m_coMove = StartCoroutine(co_move(Mathf.Clamp(target, 0.0f, 1.0f), _duration));
	}

	IEnumerator co_move(float _target, float _duration)
	{
		float from = m_position;
		float time = 0.0f;
		while (time < _duration)
		{
			yield return null;
			time += Time.deltaTime;
			m_position = Mathf.Lerp(from, _target, Mathf.Min(1.0f, time / _duration));
			apply_position();
		}
		m_coMove = null;
	}

	private void stop_move()
	{
		if (null != m_coMove)
		{
			StopCoroutine(m_coMove);
			m_coMove = null;
		}
	}

	/// <summary>
	/// The template is taken out of the content and hidden, so the content holds rows only.
	/// </summary>
	private void take_template(Transform _content)
	{
		if (m_template || _content.childCount == 0)
			return;

		m_template = _content.GetChild(0).gameObject;
		m_template.transform.SetParent(transform == _content ? null : transform, false);
		m_template.SetActive(false);
	}

	/// <summary>
	/// Moves the content so that the fraction m_position of the part that does not fit the view is
	/// scrolled past.
	/// </summary>
	private void apply_position()
	{
		if (null == m_scrollContent)
			return;

		RectTransform rt = transform as RectTransform;
		float view = 0.0f;
		if (rt)
			view = m_vertical ? rt.rect.height : rt.rect.width;
		float overflow = Mathf.Max(0.0f, m_noOfItems * m_itemSize - view);
		float offset = overflow * m_position;

		Transform content = m_scrollContent.transform;
		Vector3 pos = content.localPosition;
		content.localPosition = m_vertical ? new Vector3(pos.x, offset, pos.z) : new Vector3(-offset, pos.y, pos.z);
	}
}
