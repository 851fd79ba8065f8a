// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredLong (CodeStage.AntiCheat.ObscuredTypes).
// The real type hides the number from memory scanners; here it only keeps the value.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredLong : System.IEquatable<ObscuredLong>
	{
		private long m_value;

		private ObscuredLong(long value)
		{
			m_value = value;
		}

		public static implicit operator ObscuredLong(long value)
		{
			return new ObscuredLong(value);
		}

		public static implicit operator long(ObscuredLong value)
		{
			return value.m_value;
		}

		public bool Equals(ObscuredLong other)
		{
			return m_value == other.m_value;
		}

		public override bool Equals(object obj)
		{
			return obj is ObscuredLong other && Equals(other);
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
