// Stand-in for the socket.io plugin's SocketIOComponent: an Engine.IO v3 / socket.io client over ClientWebSocket.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using UnityEngine;

namespace SocketIO {
	// Received packets are queued by a background task and handed to the handlers in Update (main thread).
	// Events: "open" (websocket up), "connect" (socket.io "40"), event messages ("42"), "error" ("44" or a
	// transport failure, data null then), "disconnect" (socket.io "41" or the link lost after "40"), "close".
	public class SocketIOComponent : MonoBehaviour {
		public string url;
		Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
		Session session;

		public bool IsConnected { get { var s = session; return s != null && s.connected && !s.closing; } }
		public bool IsWsConnected { get { var s = session; return s != null && s.wsOpen && !s.closing; } }

		public void SetUrl(string url) { this.url = url; }

		// Fresh handler table (the callers register their handlers again after each Init).
		public void Init() { handlers = new Dictionary<string, List<Action<SocketIOEvent>>>(); }

		public void On(string ev, Action<SocketIOEvent> callback) {
			if (!handlers.TryGetValue(ev, out var list)) handlers[ev] = list = new List<Action<SocketIOEvent>>();
			list.Add(callback);
		}

		/// <summary>
		/// A lost link stays lost until the next Connect, which opens a new session and drops the
		/// old one. The plugin's component instead keeps reconnecting on its socket thread, pausing
		/// by its reconnect delay between tries.
		/// </summary>
		public void Connect() {
			Close();
			session = new Session(EngineUri(url));
		}

		public void Close() {
			session?.Close();
		}

		public void Emit(string ev) { Emit(ev, null); }

		public void Emit(string ev, JSONObject data) {
			string name = JsonSerializer.Serialize(ev);
			session?.Send("42[" + name + (data == null ? "" : "," + data) + "]");
		}

		public void Update() {
			var s = session;
			while (s != null && session == s && s.inbox.TryDequeue(out var item)) {
				if (item.log != null) Debug.LogWarning(item.log);
				if (!handlers.TryGetValue(item.name, out var list)) continue;
				var ev = new SocketIOEvent(item.name, item.data);
				foreach (var h in list.ToArray()) {
					try { h(ev); } catch (Exception e) { Debug.LogException(e); }
				}
			}
		}

		public void OnDestroy() { Close(); }
		public void OnApplicationQuit() { Close(); }

		// http(s) -> ws(s); adds the Engine.IO query when the url has none.
		static Uri EngineUri(string url) {
			var b = new UriBuilder(url);
			if (b.Scheme == "http") b.Scheme = "ws";
			else if (b.Scheme == "https") b.Scheme = "wss";
			string q = b.Query.TrimStart('?');
			if (!q.Contains("EIO=")) b.Query = (q.Length > 0 ? q + "&" : "") + "EIO=3&transport=websocket";
			return b.Uri;
		}

		sealed class Session {
			readonly ClientWebSocket ws = new ClientWebSocket();
			readonly CancellationTokenSource cts = new CancellationTokenSource();
			readonly Channel<string> outbox = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
			internal readonly ConcurrentQueue<(string name, JSONObject data, string log)> inbox = new ConcurrentQueue<(string, JSONObject, string)>();
			internal volatile bool wsOpen, connected, closing;
			int pingInterval = 25000, pingTimeout = 60000;
			long lastPong;
			bool pinging;

			public Session(Uri uri) {
				// A self-signed certificate is accepted only from a loopback host.
				ws.Options.RemoteCertificateValidationCallback = (sender, cert, chain, errors) =>
					errors == System.Net.Security.SslPolicyErrors.None || uri.IsLoopback;
				Task.Run(() => Run(uri));
			}

			public void Send(string packet) { outbox.Writer.TryWrite(packet); }

			public void Close() {
				if (closing) return;
				closing = true;
				if (connected) outbox.Writer.TryWrite("41");
				outbox.Writer.TryComplete();
				if (!wsOpen) cts.Cancel();
			}

			void Enqueue(string name, JSONObject data = null, string log = null) { inbox.Enqueue((name, data, log)); }

			async Task Run(Uri uri) {
				try {
					await ws.ConnectAsync(uri, cts.Token);
					wsOpen = true;
					lastPong = Environment.TickCount64;
					Enqueue("open");
					_ = SendLoop();
					var buf = new byte[16384];
					var msg = new System.IO.MemoryStream();
					while (true) {
						var r = await ws.ReceiveAsync(buf, cts.Token);
						if (r.MessageType == WebSocketMessageType.Close) break;
						msg.Write(buf, 0, r.Count);
						if (!r.EndOfMessage) continue;
						if (r.MessageType == WebSocketMessageType.Text) OnPacket(Encoding.UTF8.GetString(msg.GetBuffer(), 0, (int)msg.Length));
						msg.SetLength(0);
					}
				} catch (Exception e) {
					if (!closing && !cts.IsCancellationRequested) Enqueue("error", null, "socket.io: " + uri + ": " + e.Message);
				} finally {
					bool was = connected;
					connected = wsOpen = false;
					closing = true;
					outbox.Writer.TryComplete();
					cts.Cancel();
					if (was) Enqueue("disconnect");
					Enqueue("close");
					ws.Dispose();
				}
			}

			async Task SendLoop() {
				try {
					await foreach (var packet in outbox.Reader.ReadAllAsync(cts.Token))
						await ws.SendAsync(Encoding.UTF8.GetBytes(packet), WebSocketMessageType.Text, true, cts.Token);
					// Close() completed the outbox: say goodbye, give the server a moment to answer.
					await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", cts.Token);
					cts.CancelAfter(2000);
				} catch (Exception) {
					cts.Cancel();
				}
			}

			async Task PingLoop() {
				try {
					while (!cts.IsCancellationRequested) {
						await Task.Delay(pingInterval, cts.Token);
						if (Environment.TickCount64 - Interlocked.Read(ref lastPong) > pingInterval + pingTimeout) {
							Enqueue("error", null, "socket.io: ping timeout");
							cts.Cancel();
							return;
						}
						Send("2");
					}
				} catch (OperationCanceledException) {
				}
			}

			void OnPacket(string p) {
				if (p.Length == 0) return;
				switch (p[0]) {
				case '0':	// open: {"sid":..,"pingInterval":..,"pingTimeout":..}
					try {
						if (JsonNode.Parse(p.Substring(1)) is JsonObject o) {
							if (o["pingInterval"] is JsonValue pi && pi.TryGetValue(out int i) && i > 0) pingInterval = i;
							if (o["pingTimeout"] is JsonValue pt && pt.TryGetValue(out int t) && t > 0) pingTimeout = t;
						}
					} catch (JsonException) { }
					if (!pinging) { pinging = true; _ = PingLoop(); }
					break;
				case '1': cts.Cancel(); break;	// server closes
				case '2': Send("3" + p.Substring(1)); break;
				case '3': Interlocked.Exchange(ref lastPong, Environment.TickCount64); break;
				case '4': OnMessage(p.Substring(1)); break;
				}
			}

			// socket.io packet: type digit, optional "/nsp,", optional ack id, then JSON.
			void OnMessage(string m) {
				if (m.Length == 0) return;
				string rest = m.Substring(1);
				if (rest.StartsWith("/")) {
					int comma = rest.IndexOf(',');
					rest = comma < 0 ? "" : rest.Substring(comma + 1);
				}
				int n = 0;
				while (n < rest.Length && char.IsDigit(rest[n])) n++;
				rest = rest.Substring(n);
				switch (m[0]) {
				case '0':
					if (!connected) { connected = true; Enqueue("connect"); }
					break;
				case '1':
					if (connected) { connected = false; Enqueue("disconnect"); }
					break;
				case '2':
					JsonArray arr = null;
					try { arr = JsonNode.Parse(rest) as JsonArray; } catch (JsonException) { }
					if (arr != null && arr.Count > 0 && arr[0] is JsonValue v && v.TryGetValue(out string name))
						Enqueue(name, arr.Count > 1 ? JSONObject.Wrap(arr[1]) : null);
					break;
				case '4':
					Enqueue("error", rest.Length > 0 ? JSONObject.Parse(rest) : null);
					break;
				}
			}
		}
	}
}
