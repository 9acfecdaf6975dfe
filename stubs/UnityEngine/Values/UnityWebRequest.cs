// Stands in for Unity: UnityEngine.Networking.UnityWebRequest - real HTTP over one static HttpClient; the
// request runs on the thread pool and its result is taken over on the game's thread (isDone / the frame loop).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		protected byte[] bytes;
		public byte[] data => bytes;
		public string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);
		public bool isDone { get; internal set; }
		internal virtual void receive(byte[] body) { bytes = body; isDone = true; }
		public void Dispose() { }
	}

	public class DownloadHandlerBuffer : DownloadHandler { }

	public class DownloadHandlerTexture : DownloadHandler
	{
		Texture2D tex;
		public DownloadHandlerTexture() { }
		public DownloadHandlerTexture(bool readable) { }
		public Texture2D texture
		{
			get
			{
				// Only PNG bodies decode, so texture is null for a JPEG that Unity's handler would
				// decode.
				if (tex == null && bytes != null) { tex = new Texture2D(2, 2); if (!tex.LoadImage(bytes)) tex = null; }
				return tex;
			}
		}
		public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
	}

	public class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
		public void Dispose() { }
	}

	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	public class UnityWebRequestAsyncOperation : CustomYieldInstruction
	{
		public UnityWebRequest webRequest { get; internal set; }
		public event Action<UnityWebRequestAsyncOperation> completed;
		public bool isDone => webRequest.isDone;
		/// <summary>
		/// Progress here is only 0 or 1; Unity reports the fraction done while the request runs.
		/// </summary>
		public float progress => isDone ? 1f : 0f;
		public override bool keepWaiting => !isDone;
		internal void fireCompleted() => completed?.Invoke(this);
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

		static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
		Dictionary<string, string> responseHeaders;
		HttpContent formContent;   // a WWWForm's body
		Task<(long code, byte[] body, Dictionary<string, string> headers, string error)> task;
		CancellationTokenSource cts;
		UnityWebRequestAsyncOperation op;

		public string url { get; set; }
		public string method { get; set; } = kHttpVerbGET;
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public int timeout { get; set; }   // seconds, 0 = none
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;
		public bool disposeUploadHandlerOnDispose { get; set; } = true;
		/// <summary>
		/// Stored but never read when the message is built or sent.
		/// </summary>
		public bool chunkedTransfer { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public Result result { get; private set; } = Result.InProgress;
		public bool isNetworkError => result == Result.ConnectionError;
		public bool isHttpError => result == Result.ProtocolError;
		/// <summary>
		/// Like the operation's progress, these jump from 0 to 1. downloadedBytes stays 0 until
		/// isDone has taken the response over.
		/// </summary>
		public float downloadProgress => isDone ? 1f : 0f;
		public float uploadProgress => isDone ? 1f : 0f;
		public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);

		public UnityWebRequest() { }
		public UnityWebRequest(string url) { this.url = url; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
		public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
		public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

		// as Unity: the string is url-escaped and sent as a form body
		public static UnityWebRequest Post(string uri, string postData)
		{
			var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
			if (!string.IsNullOrEmpty(postData))
				r.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData))) { contentType = "application/x-www-form-urlencoded" };
			return r;
		}
		public static UnityWebRequest Post(string uri, string postData, string contentType)
		{
			var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
			r.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType };
			return r;
		}
		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
			r.formContent = formData?.toContent();
			return r;
		}
		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
			r.formContent = new FormUrlEncodedContent(formFields);
			return r;
		}
		public static UnityWebRequest Put(string uri, byte[] bodyData) =>
			new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
		public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));

		public static string EscapeURL(string s) => Uri.EscapeDataString(s).Replace("%20", "+");
		public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

		public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }
		public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out string v) ? v : null;
		public string GetResponseHeader(string name)
		{
			if (responseHeaders == null) return null;
			foreach (var kv in responseHeaders) if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) return kv.Value;
			return null;
		}
		public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (op != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
			op = new UnityWebRequestAsyncOperation { webRequest = this };
			cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
			HttpRequestMessage msg = buildMessage();
			CancellationToken ct = cts.Token;
			task = Task.Run(() => send(msg, ct));
			// the frame loop takes the result over, so `completed` fires even when nobody polls
			Engine.onTweenUpdate += onFrame;
			return op;
		}
		public UnityWebRequestAsyncOperation Send() => SendWebRequest();

		void onFrame() { if (isDone) Engine.onTweenUpdate -= onFrame; }

		HttpRequestMessage buildMessage()
		{
			var msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
			if (formContent != null) msg.Content = formContent;
			else if (uploadHandler?.data != null)
			{
				msg.Content = new ByteArrayContent(uploadHandler.data);
				if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
			}
			foreach (var kv in requestHeaders)
			{
				if (msg.Headers.TryAddWithoutValidation(kv.Key, kv.Value)) continue;
				if (msg.Content != null) { msg.Content.Headers.Remove(kv.Key); msg.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value); }
			}
			return msg;
		}

		static async Task<(long, byte[], Dictionary<string, string>, string)> send(HttpRequestMessage msg, CancellationToken ct)
		{
			try
			{
				using (HttpResponseMessage resp = await client.SendAsync(msg, ct).ConfigureAwait(false))
				{
					byte[] body = await resp.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
					var headers = new Dictionary<string, string>();
					foreach (var h in resp.Headers) headers[h.Key] = string.Join(", ", h.Value);
					foreach (var h in resp.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
					int code = (int)resp.StatusCode;
					string err = code >= 400 ? "HTTP/" + resp.Version + " " + code + " " + resp.ReasonPhrase : null;
					return (code, body, headers, err);
				}
			}
			catch (OperationCanceledException) { return (0, null, null, ct.IsCancellationRequested ? "Request timeout" : "Request aborted"); }
			catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is UriFormatException)
			{
				return (0, null, null, "Cannot connect to destination host: " + e.Message);
			}
		}

		// true once the response is in; taking it over happens on the caller's (the game's) thread. The simulated
		// clock runs faster than the real one, so the first frame that asks waits for the answer.
		public bool isDone
		{
			get
			{
				if (result != Result.InProgress) return true;
				if (task == null) return false;
				task.Wait();
				var (code, body, headers, err) = task.Result;
				responseCode = code;
				responseHeaders = headers;
				error = err;
				if (body != null) downloadHandler?.receive(body);
				result = code == 0 ? Result.ConnectionError : code >= 400 ? Result.ProtocolError : Result.Success;
				op.fireCompleted();
				return true;
			}
		}

		public void Abort() { cts?.Cancel(); }

		public void Dispose()
		{
			Abort();
			if (op != null) Engine.onTweenUpdate -= onFrame;
			if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
			if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
		}
	}
}
