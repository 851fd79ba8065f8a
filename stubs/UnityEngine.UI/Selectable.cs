// Stand-in for UnityEngine.UI.Selectable, Button, Toggle, ToggleGroup and Slider (Unity UI): interactive UI
// controls; a test or the host clicks a button by invoking its onClick.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		internal ButtonClickedEvent m_onClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_onClick; } set { m_onClick = value; } }
	}

	public class Toggle : Selectable
	{
		public bool isOn { get; set; }
	}

	public class ToggleGroup : UIBehaviour { }

	public class Slider : Selectable
	{
		internal float m_value;

		/// <summary>Clamped to the default range [0, 1].</summary>
		public float value { get { return m_value; } set { m_value = Mathf.Clamp01(value); } }
	}
}
