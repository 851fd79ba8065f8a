// Stand-in for UnityEngine.TextAsset, Texture, Texture2D, Sprite, AudioClip and ScriptableObject (Unity engine):
// asset types. Text comes from files; a texture reads its size from PNG bytes; the rest are blank placeholders.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] m_bytes = new byte[0];

		public TextAsset() { }
		public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }

		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
		public byte[] bytes { get { return m_bytes; } }

		public override string ToString() { return text; }
	}

	public class Texture : Object
	{
		internal int m_width;
		internal int m_height;

		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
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
		internal Texture2D m_texture;
		internal Rect m_rect;

		internal Sprite() { }

		public Texture2D texture { get { return m_texture; } }
		public Rect rect { get { return m_rect; } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite s = new Sprite();
			s.m_texture = texture;
			s.m_rect = rect;
			s.m_name = texture == null ? "" : texture.name;
			return s;
		}
	}

	public class AudioClip : Object
	{
		internal AudioClip() { }
		public float length { get { return 0f; } }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
	}
}
