// Stand-in for the engine's WWW and WWWForm (real HTTP through System.Net.Http, done in the background and
// yielded by coroutines until done) and Ping (a real ICMP round trip, to this machine only).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly StringBuilder body = new StringBuilder();
		public void AddField(string fieldName, string value)
		{
			if (body.Length > 0) body.Append('&');
			body.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value));
		}
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }
	}

	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false });
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		byte[] result = new byte[0];
		string failure;

		public WWW(string url, WWWForm form) : this(url, form.data, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			if (headers != null) headers = new Dictionary<string, string>(headers);
			Task.Run(async () =>
			{
				try
				{
					var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
					if (postData != null)
					{
						request.Content = new ByteArrayContent(postData);
						request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
					}
					if (headers != null)
						foreach (var h in headers)
							if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
							{
								request.Content.Headers.Remove(h.Key);
								request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
					using (HttpResponseMessage r = await client.SendAsync(request, cancel.Token))
					{
						result = await r.Content.ReadAsByteArrayAsync();
						if (!r.IsSuccessStatusCode) failure = (int)r.StatusCode + " " + r.ReasonPhrase;
					}
				}
				catch (Exception e) { failure = e.Message; }
				done = true;
			});
		}

		public string url { get; private set; }
		public bool isDone { get { return done; } }
		public string error { get { return done ? failure : null; } }
		public byte[] bytes { get { return done ? result : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); } }
		public void Dispose() { cancel.Cancel(); }

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}

	public sealed class Ping
	{
		volatile bool done;
		int ms = -1;

		public Ping(string address)
		{
			ip = address;
			IPAddress a;
			// Any address other than "localhost" or a loopback IP finishes at once with time -1 in
			// this stub, unlike Unity's Ping, which sends to any IP address.
			if (address != "localhost" && !(IPAddress.TryParse(address, out a) && IPAddress.IsLoopback(a))) { done = true; return; }
			Task.Run(async () =>
			{
				try
				{
					var watch = Stopwatch.StartNew();
					using (var p = new System.Net.NetworkInformation.Ping())
						if ((await p.SendPingAsync(address, 2000)).Status == System.Net.NetworkInformation.IPStatus.Success)
							ms = (int)Math.Ceiling(watch.Elapsed.TotalMilliseconds);
				}
				catch (Exception) { }
				done = true;
			});
		}

		public string ip { get; private set; }
		public bool isDone { get { return done; } }
		public int time { get { return done ? ms : -1; } }
		/// <summary>
		/// Does nothing in this stub, whereas Unity's DestroyPing releases the ping's native
		/// object.
		/// </summary>
		public void DestroyPing() { }
	}
}
