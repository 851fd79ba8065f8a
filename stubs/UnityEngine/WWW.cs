// Stand-in for UnityEngine.WWW (Unity engine, obsolete legacy web class): a real HTTP GET (see Http), yielded on
// until it is done; size (an obsolete member) is the byte count; error tells a failed request or an HTTP error
// status.
using System;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Http m_http;

		public WWW(string url)
		{
			m_http = Http.Get(url, null);
		}

		public override bool keepWaiting { get { return !m_http.m_done; } }
		public byte[] bytes { get { return m_http.m_done ? m_http.m_bytes : new byte[0]; } }

		[Obsolete("Use bytes.Length")]
		public int size { get { return bytes.Length; } }

		public string error { get { return m_http.m_done ? m_http.m_error : null; } }

		public void Dispose() { }
	}
}
