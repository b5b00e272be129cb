// Stand-in for UnityEngine.WWW and WWWForm: real HTTP with HttpClient on a background task (the engine is not here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	// Done when the whole answer is in: error is null on 2xx, else "404 Not Found" or the exception's message.
	// A self-signed (untrusted) certificate is accepted only from a loopback host. Paths and file:// URLs read the file.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler {
			ServerCertificateCustomValidationCallback = (req, cert, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None || IsLoopback(req.RequestUri.Host)
		}) { Timeout = Timeout.InfiniteTimeSpan };

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		byte[] data = new byte[0];
		string err;
		AssetBundle bundle;
		bool bundleRead;

		public bool isDone => done;
		/// <summary>
		/// Progress is only 0 until the whole answer is in and 1 after it in this stub, while
		/// Unity's WWW reports the fraction downloaded so far.
		/// </summary>
		public float progress => done ? 1f : 0f;
		public string error => done ? err : null;
		public byte[] bytes => done ? data : new byte[0];
		public string text => done ? new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF') : "";
		// The answer read once as a stand-in asset bundle (null when it is not one), as Unity keeps it.
		public AssetBundle assetBundle {
			get {
				if (!bundleRead && done) { bundleRead = true; bundle = AssetBundle.Read(data); }
				return bundle;
			}
		}
		public override bool keepWaiting => !done;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Task.Run(() => Fetch(url, postData, headers, cancel.Token));
		}

		async Task Fetch(string u, byte[] postData, Dictionary<string, string> headers, CancellationToken ct)
		{
			try {
				if (!u.Contains("://") || u.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
					data = await File.ReadAllBytesAsync(u.Contains("://") ? new Uri(u).LocalPath : u, ct);
				} else {
					var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, u);
					if (postData != null) req.Content = new ByteArrayContent(postData);
					if (headers != null)
						foreach (KeyValuePair<string, string> h in headers)
							if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
					using (HttpResponseMessage res = await client.SendAsync(req, ct)) {
						data = await res.Content.ReadAsByteArrayAsync(ct);
						if (!res.IsSuccessStatusCode) err = (int)res.StatusCode + " " + res.ReasonPhrase;
					}
				}
			} catch (Exception e) {
				err = e.Message;
			}
			done = true;
		}

		static bool IsLoopback(string host) => host == "localhost" || IPAddress.TryParse(host.Trim('[', ']'), out IPAddress a) && IPAddress.IsLoopback(a);

		public static string UnEscapeURL(string s) => WebUtility.UrlDecode(s);

		public void Dispose() => cancel.Cancel();
	}

	// Text fields only: application/x-www-form-urlencoded; with binary data: multipart/form-data.
	public class WWWForm
	{
		readonly List<(string name, byte[] value, bool binary)> fields = new List<(string, byte[], bool)>();
		readonly string boundary = "standin-" + Guid.NewGuid().ToString("N");

		public void AddField(string fieldName, string value) => fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), false));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public void AddBinaryData(string fieldName, byte[] contents) => fields.Add((fieldName, contents, true));

		bool Multipart => fields.Exists(f => f.binary);

		public Dictionary<string, string> headers => new Dictionary<string, string> {
			["Content-Type"] = Multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded"
		};

		public byte[] data {
			get {
				var ms = new MemoryStream();
				void W(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
				for (int i = 0; i < fields.Count; i++) {
					(string name, byte[] value, bool binary) = fields[i];
					if (!Multipart) {
						W((i > 0 ? "&" : "") + WebUtility.UrlEncode(name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(value)));
						continue;
					}
					W("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"" + (binary ? "; filename=\"" + name + ".dat\"" : "")
						+ "\r\nContent-Type: " + (binary ? "application/octet-stream" : "text/plain; charset=\"utf-8\"") + "\r\n\r\n");
					ms.Write(value, 0, value.Length);
					W("\r\n");
				}
				if (Multipart) W("--" + boundary + "--\r\n");
				return ms.ToArray();
			}
		}
	}
}
