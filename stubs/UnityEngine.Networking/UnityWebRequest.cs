// Stand-in for UnityEngine.Networking.UnityWebRequest, UnityWebRequestAsyncOperation and DownloadHandler
// (Unity engine): a real HTTP GET (see Http); the obsolete Send()/isError forms the game calls are kept.
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal Http m_http;
		public string text { get { return m_http == null ? null : Encoding.UTF8.GetString(m_http.m_bytes); } }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	public class UnityWebRequest : IDisposable
	{
		Http m_http;
		UnityWebRequestAsyncOperation m_op;

		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

		public string url { get; private set; }
		public string method { get; private set; }
		public DownloadHandler downloadHandler { get; set; }

		public static UnityWebRequest Get(string uri)
		{
			UnityWebRequest r = new UnityWebRequest(uri, "GET");
			r.downloadHandler = new DownloadHandler();
			return r;
		}

		/// <summary>Starts the request; the operation is done on a later frame.</summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_op != null) return m_op;
			m_op = new UnityWebRequestAsyncOperation();
			UnityWebRequestAsyncOperation op = m_op;
			m_http = Http.Get(url, delegate { op.Finish(); });
			if (downloadHandler != null) downloadHandler.m_http = m_http;
			return m_op;
		}

		[Obsolete("Use SendWebRequest()")]
		public AsyncOperation Send() { return SendWebRequest(); }

		bool isDone { get { return m_http != null && m_http.m_done; } }

		public bool isNetworkError { get { return isDone && m_http.m_networkError; } }

		[Obsolete("Use isNetworkError")]
		public bool isError { get { return isNetworkError; } }

		public string error { get { return isDone ? m_http.m_error : null; } }

		/// <summary>Lets go of the reply: neither the request nor its download handler holds it after.</summary>
		public void Dispose()
		{
			m_http = null;
			if (downloadHandler != null) downloadHandler.m_http = null;
		}
	}
}
