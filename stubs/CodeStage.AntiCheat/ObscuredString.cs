// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredString (CodeStage.AntiCheat.ObscuredTypes).
// The real type hides the text from memory scanners; here it only keeps the text. Like the real
// one it is a reference type: a null string converts to a null ObscuredString and back. The game
// compares against ObscuredString.Empty, which the stand-in provides.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	public sealed class ObscuredString : System.IEquatable<ObscuredString>
	{
		public static readonly ObscuredString Empty = new ObscuredString(string.Empty);

		private readonly string m_value;

		private ObscuredString(string value)
		{
			m_value = value;
		}

		public static implicit operator ObscuredString(string value)
		{
			return value == null ? null : new ObscuredString(value);
		}

		public static implicit operator string(ObscuredString value)
		{
			return value?.m_value;
		}

		// Also serves comparisons with a plain string, which converts to ObscuredString.
		public static bool operator ==(ObscuredString a, ObscuredString b)
		{
			if (ReferenceEquals(a, b))
				return true;
			if (a is null || b is null)
				return false;
			return a.m_value == b.m_value;
		}

		public static bool operator !=(ObscuredString a, ObscuredString b)
		{
			return !(a == b);
		}

		public bool Equals(ObscuredString other)
		{
			return !(other is null) && m_value == other.m_value;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ObscuredString);
		}

		public override int GetHashCode()
		{
			return m_value.GetHashCode();
		}

		public override string ToString()
		{
			return m_value;
		}
	}
}
