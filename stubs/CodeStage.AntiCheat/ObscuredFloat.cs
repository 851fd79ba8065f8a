// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredFloat (CodeStage.AntiCheat.ObscuredTypes).
// The real type hides the number from memory scanners; here it only keeps the value.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredFloat : System.IEquatable<ObscuredFloat>
	{
		private float m_value;

		private ObscuredFloat(float value)
		{
			m_value = value;
		}

		public static implicit operator ObscuredFloat(float value)
		{
			return new ObscuredFloat(value);
		}

		public static implicit operator float(ObscuredFloat value)
		{
			return value.m_value;
		}

		public bool Equals(ObscuredFloat other)
		{
			return m_value.Equals(other.m_value);
		}

		public override bool Equals(object obj)
		{
			return obj is ObscuredFloat other && Equals(other);
		}

		public override int GetHashCode()
		{
			return m_value.GetHashCode();
		}

		public override string ToString()
		{
			return m_value.ToString();
		}
	}
}
