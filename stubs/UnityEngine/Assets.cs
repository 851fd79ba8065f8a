// Stand-in for UnityEngine.TextAsset, Texture, Texture2D, Sprite, AudioClip and ScriptableObject (Unity engine):
// asset types. Text comes from files; a texture reads its size from PNG bytes; the rest are blank placeholders.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] m_bytes = new byte[0];

		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
	}

	public class Texture : Object
	{
		internal int m_width;
		internal int m_height;

		public int width { get { return m_width; } }
		public int height { get { return m_height; } }
	}

	public class Texture2D : Texture
	{
		internal byte[] m_data;

		internal Texture2D() { }
		public Texture2D(int width, int height) { m_width = width; m_height = height; }

		/// <summary>Takes PNG bytes (size read from the IHDR header); false when they are not a PNG.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G')
				return false;
			m_width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			m_height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			m_data = data;
			return true;
		}
	}

	public class Sprite : Object
	{
		internal Sprite() { }
	}

	public class AudioClip : Object
	{
		internal AudioClip() { }
	}

	public class ScriptableObject : Object
	{
	}
}
