// Stand-in for UnityEngine.UI.Selectable, Button, Toggle, ToggleGroup and Slider (Unity UI): interactive UI
// controls; a test or the host clicks a button by invoking its onClick and taps a toggle by setting isOn.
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
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();
		public ToggleGroup group;

		bool m_isOn;

		/// <summary>A change raises onValueChanged; turning on first turns off the others of its group.</summary>
		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				if (m_isOn == value) return;
				m_isOn = value;
				if (value && group)
					foreach (Toggle t in group.GetComponentsInChildren<Toggle>(true))
						if (t != this && t.group == group) t.isOn = false;
				onValueChanged.Invoke(value);
			}
		}
	}

	/// <summary>Its toggles are looked up among its children, where the scene lists place them.</summary>
	public class ToggleGroup : UIBehaviour { }

	public class Slider : Selectable
	{
		internal float m_value;

		/// <summary>Clamped to the default range [0, 1].</summary>
		public float value { get { return m_value; } set { m_value = Mathf.Clamp01(value); } }
	}
}
