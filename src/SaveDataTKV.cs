using System.Collections.Generic;

/// <summary>
/// A small key/value table kept in insertion order, saved as two strings: the keys joined and the
/// values joined in the same order.
/// </summary>
public class SaveDataTKV
{
	const char SEPARATOR = '|';

	private List<string> m_keys = new List<string>();
	private List<string> m_values = new List<string>();

	/// <summary>
	/// A key never set gives an empty string.
	/// </summary>
	public string get_data(string _key)
	{
		int index = m_keys.IndexOf(_key);
		return index < 0 ? string.Empty : m_values[index];
	}

	public void set_data(string _key, string _value)
	{
		int index = m_keys.IndexOf(_key);
		if (index < 0) {
			m_keys.Add(_key);
			m_values.Add(_value);
		} else {
			m_values[index] = _value;
		}
	}

	public string get_key_string()
	{
		return string.Join(SEPARATOR.ToString(), m_keys);
	}

	public string get_string()
	{
		return string.Join(SEPARATOR.ToString(), m_values);
	}
}
