// Stand-in for UnityEngine.WWW (Unity engine, obsolete legacy web class): a real HTTP GET (see Http), yielded on
// until it is done; size (an obsolete member) is the byte count.
using System;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Http m_http;

		public WWW(string url)
		{
			this.url = url;
			m_http = Http.Get(url, null);
		}

		public string url { get; private set; }
		public bool isDone { get { return m_http.m_done; } }
		public override bool keepWaiting { get { return !m_http.m_done; } }
		public string error { get { return isDone ? m_http.m_error : null; } }
		public byte[] bytes { get { return isDone ? m_http.m_bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		[Obsolete("Use bytes.Length")]
		public int size { get { return bytes.Length; } }

		public void Dispose() { }
	}
}
