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
		public class ToggleEvent : UnityEvent<bool> { }

		internal bool m_isOn;
		internal ToggleEvent m_onValueChanged = new ToggleEvent();

		public ToggleGroup group { get; set; }
		public ToggleEvent onValueChanged { get { return m_onValueChanged; } set { m_onValueChanged = value; } }

		/// <summary>Setting a new value raises onValueChanged.</summary>
		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				if (m_isOn == value) return;
				m_isOn = value;
				m_onValueChanged.Invoke(value);
			}
		}
	}

	public class ToggleGroup : UIBehaviour { }

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		internal float m_value;
		internal SliderEvent m_onValueChanged = new SliderEvent();

		public float minValue { get; set; } = 0f;
		public float maxValue { get; set; } = 1f;
		public SliderEvent onValueChanged { get { return m_onValueChanged; } set { m_onValueChanged = value; } }

		/// <summary>Clamped to [minValue, maxValue]; a change raises onValueChanged.</summary>
		public float value
		{
			get { return m_value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (v == m_value) return;
				m_value = v;
				m_onValueChanged.Invoke(v);
			}
		}
	}
}
