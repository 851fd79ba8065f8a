using UnityEngine;

/// <summary>
/// Sits on the battle's popup X button. While enabled, the popup it holds (a tower-site popup) stays
/// on its spot of the map when the player pans or zooms the map (PinchZoom) with the popup open.
/// </summary>
public class PinchMove : MonoBehaviour
{
	[HideInInspector] public Transform m_popup;

	private Transform m_anchorPopup = null;
	private Vector3 m_anchor;

	void Update()
	{
		KgGameLogic logic = KgGameLogic.instance();
		Transform map = logic ? logic.m_sceneRoot : null;
		if (!m_popup || !map)
		{
			m_anchorPopup = null;
			return;
		}

		// Between touches the popup's spot on the map is taken again, since code may move it (the
		// edge adjustment tweens the map and the popup together).
		if (Input.touches.Length == 0 || m_anchorPopup != m_popup)
		{
			m_anchorPopup = m_popup;
			m_anchor = map.InverseTransformPoint(m_popup.position);
			return;
		}

		m_popup.position = map.TransformPoint(m_anchor);
	}
}
