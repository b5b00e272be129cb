// Stand-in for the game's server host: HTTPS on 127.0.0.1 with a self-signed certificate made at start.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer {
	public static class Program {
		public static int Port;
		static readonly object logLock = new object();

		// Usage: GameServer --port PORT [--state PATH] [--maintenance SECONDS]   (port 0 = any free port)
		public static async Task<int> Main(string[] args) {
			int port = -1, maintenance = 0;
			string statePath = Path.Combine(Directory.GetCurrentDirectory(), "gameserver-state.json");
			for (int i = 0; i + 1 < args.Length; i++) {
				if (args[i] == "--port" && int.TryParse(args[i + 1], out int p)) port = p;
				else if (args[i] == "--state") statePath = args[i + 1];
				else if (args[i] == "--maintenance" && int.TryParse(args[i + 1], out int m)) maintenance = m;
			}
			if (port < 0 || port > 65535) {
				Console.Error.WriteLine("usage: GameServer --port PORT [--state PATH] [--maintenance SECONDS]");
				return 2;
			}
			State state = State.Load(statePath);
			state.Maintenance.Until = DateTime.Now.AddSeconds(maintenance);

			var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new string[0] });
			builder.Logging.ClearProviders();
			X509Certificate2 cert = MakeCertificate();
			builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(cert)));
			var app = builder.Build();
			app.UseWebSockets();
			app.Run(ctx => {
				if (ctx.Request.Path.StartsWithSegments("/system-multi/home") || ctx.Request.Path.StartsWithSegments("/system-multi/battle")) {
					if (ctx.WebSockets.IsWebSocketRequest) return SocketConn.Run(ctx, state);
					ctx.Response.StatusCode = 400;
					return ctx.Response.WriteAsync("websocket transport only");
				}
				if (ctx.Request.Path.StartsWithSegments("/img")) return Files.Handle(ctx);
				return Api.Handle(ctx, state);
			});
			await app.StartAsync();
			Port = new Uri(app.Urls.First()).Port;
			Log("listening on https://127.0.0.1:" + Port);
			await app.WaitForShutdownAsync();
			return 0;
		}

		public static void Log(string line) {
			lock (logLock) {
				Console.WriteLine(line);
				Console.Out.Flush();
			}
		}

		// Re-imported as PKCS#12 so that the TLS stack gets a certificate with a usable private key.
		static X509Certificate2 MakeCertificate() {
			using (RSA rsa = RSA.Create(2048)) {
				var req = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				var san = new SubjectAlternativeNameBuilder();
				san.AddIpAddress(IPAddress.Loopback);
				san.AddDnsName("localhost");
				req.CertificateExtensions.Add(san.Build());
				req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
				req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
				using (X509Certificate2 made = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
					return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
			}
		}
	}
}
