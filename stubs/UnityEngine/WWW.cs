// Stand-in for the Unity engine (not Unity's code): WWW downloads over HTTP. HttpClient honours the
// http_proxy setting, so no proxy code is here.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
	/// <summary>A GET of the address, or a POST of the bytes, on a background task. On failure error
	/// says why, and text and bytes are empty.</summary>
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		static readonly List<Task> s_Pending = new List<Task>();
		readonly Task m_Task;
		byte[] m_Bytes = new byte[0];
		public string error { get; private set; }

		public WWW(string url) : this(url, null) { }

		public WWW(string url, byte[] postData)
		{
			m_Task = Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage response = postData == null ? await s_Client.GetAsync(url) : await s_Client.PostAsync(url, new ByteArrayContent(postData));
					byte[] body = await response.Content.ReadAsByteArrayAsync();
					if (response.IsSuccessStatusCode)
						m_Bytes = body;
					else
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				catch (Exception e)
				{
					error = e.Message;
				}
			});
			lock (s_Pending)
				s_Pending.Add(m_Task);
		}

		public bool isDone { get { return m_Task.IsCompleted; } }
		public byte[] bytes { get { return m_Bytes; } }
		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public void Dispose() { }

		/// <summary>Form-encodes the text: a space becomes '+', other signs %xx.</summary>
		public static string EscapeURL(string s) { return HttpUtility.UrlEncode(s); }

		/// <summary>The player waits for the downloads under way between frames.</summary>
		internal static void AwaitPending()
		{
			Task[] tasks;
			lock (s_Pending)
			{
				tasks = s_Pending.ToArray();
				s_Pending.Clear();
			}
			Task.WaitAll(tasks);
		}
	}
}
