// Stand-in for the HTTP transport under UnityWebRequest and WWW (Unity engine internals): a real GET with
// System.Net.Http. The reply is taken in at the start of the next frame (that frame waits for it, at most the
// timeout), so the request finishes on a later frame than the one that sent it.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	internal sealed class Http
	{
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

		internal bool m_done;
		internal bool m_networkError;
		internal long m_status;
		internal string m_error;
		internal byte[] m_bytes = new byte[0];
		Task<HttpResponseMessage> m_task;

		/// <summary>Starts the GET; onDone runs on the frame the reply (or failure) is taken in.</summary>
		internal static Http Get(string url, Action onDone)
		{
			Http h = new Http();
			try { h.m_task = s_client.GetAsync(url); }
			catch (Exception e) { h.Fail(e); }
			Engine.AddPoller(delegate { h.Finish(); if (onDone != null) onDone(); return true; });
			return h;
		}

		void Finish()
		{
			if (m_task == null) { m_done = true; return; }
			try
			{
				HttpResponseMessage r = m_task.GetAwaiter().GetResult();
				m_status = (long)r.StatusCode;
				m_bytes = r.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				if (!r.IsSuccessStatusCode) m_error = "HTTP/1.1 " + m_status + " " + r.ReasonPhrase;
			}
			catch (Exception e) { Fail(e); }
			m_done = true;
		}

		void Fail(Exception e)
		{
			while (e.InnerException != null && (e is AggregateException || e is HttpRequestException)) e = e.InnerException;
			m_networkError = true;
			m_error = e is TaskCanceledException ? "Request timeout" : e.Message;
			m_bytes = new byte[0];
		}
	}
}
