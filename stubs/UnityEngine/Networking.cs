// Stand-in for the Unity engine's networking (UnityWebRequest, multipart form sections, WWW): not the engine, just
// enough for the scripts to run. Requests really go out through System.Net.Http; file:// URLs are read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	internal static class Net
	{
		internal static readonly HttpClient Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		// Runs `done` on the frame thread, at the start of the first frame after `t` has finished.
		internal static void When(Task t, Action done)
		{
			EngineHost.Later(() => { if (t.IsCompleted) done(); else When(t, done); });
		}

		// file:// (or a plain path) from disk, http(s) through HttpClient; a non-success status throws.
		internal static async Task<byte[]> Read(string url, CancellationToken ct)
		{
			if (!url.StartsWith("http://") && !url.StartsWith("https://"))
				return File.ReadAllBytes(url.StartsWith("file://") ? new Uri(url).LocalPath : url);
			using (var r = await Http.GetAsync(url, ct))
			{
				if (!r.IsSuccessStatusCode) throw new HttpRequestException((int)r.StatusCode + " " + r.ReasonPhrase);
				return await r.Content.ReadAsByteArrayAsync(ct);
			}
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly CancellationTokenSource _cts = new CancellationTokenSource();
		readonly Task _task;
		byte[] _bytes;
		string _error;

		public WWW(string url)
		{
			_task = Task.Run(async () =>
			{
				try { _bytes = await Net.Read(url, _cts.Token); }
				catch (Exception e) { _error = e.Message; }
			});
		}

		public override bool keepWaiting { get { return !_task.IsCompleted; } }
		public bool isDone { get { return _task.IsCompleted; } }
		public string error { get { return _error; } }
		public byte[] bytes { get { return _bytes ?? new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}

		public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }

		public void Dispose() { _cts.Cancel(); }
	}
}

namespace UnityEngine.Networking
{
	public interface IMultipartFormSection
	{
		string sectionName { get; }
		byte[] sectionData { get; }
	}

	public class MultipartFormDataSection : IMultipartFormSection
	{
		public MultipartFormDataSection(string data) { sectionData = Encoding.UTF8.GetBytes(data); }
		public string sectionName { get; }
		public byte[] sectionData { get; }
	}

	public class UnityWebRequest
	{
		string _url;
		HttpContent _body;

		public int timeout;
		public bool isNetworkError { get; private set; }
		public string error { get; private set; }

		// multipart/form-data: one part per section; a section without a name gets a part without one.
		public static UnityWebRequest Post(string url, List<IMultipartFormSection> multipartFormSections)
		{
			var form = new MultipartFormDataContent();
			foreach (var s in multipartFormSections)
			{
				var part = new ByteArrayContent(s.sectionData);
				part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = s.sectionName == null ? null : "\"" + s.sectionName + "\"" };
				form.Add(part);
			}
			return new UnityWebRequest { _url = url, _body = form };
		}

		// Done at the first frame after the response or the failure (connection error or timeout) arrives.
		public AsyncOperation Send()
		{
			var op = new AsyncOperation();
			var t = Task.Run(async () =>
			{
				using (var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
				{
					try { (await Net.Http.PostAsync(_url, _body, cts.Token)).Dispose(); }
					catch (Exception e)
					{
						isNetworkError = true;
						error = cts.IsCancellationRequested ? "Request timeout" : e.Message;
					}
				}
			});
			Net.When(t, () => op.isDone = true);
			return op;
		}
	}
}
