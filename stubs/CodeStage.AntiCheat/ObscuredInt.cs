// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredInt (CodeStage.AntiCheat.ObscuredTypes).
// The real type hides the number from memory scanners; here it only keeps the value, which is all
// the game's logic rests on. It converts implicitly to exactly one integral type (int), so it can be
// a switch value and pass where long is expected.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt : System.IEquatable<ObscuredInt>
	{
		private int m_value;

		private ObscuredInt(int value)
		{
			m_value = value;
		}

		public static implicit operator ObscuredInt(int value)
		{
			return new ObscuredInt(value);
		}

		public static implicit operator int(ObscuredInt value)
		{
			return value.m_value;
		}

		public static ObscuredInt operator ++(ObscuredInt input)
		{
			return new ObscuredInt(input.m_value + 1);
		}

		public static ObscuredInt operator --(ObscuredInt input)
		{
			return new ObscuredInt(input.m_value - 1);
		}

		public bool Equals(ObscuredInt other)
		{
			return m_value == other.m_value;
		}

		public override bool Equals(object obj)
		{
			return obj is ObscuredInt other && Equals(other);
		}

		public override int GetHashCode()
		{
			return m_value.GetHashCode();
		}

		public override string ToString()
		{
			return m_value.ToString();
		}

		public string ToString(string format)
		{
			return m_value.ToString(format);
		}
	}
}
