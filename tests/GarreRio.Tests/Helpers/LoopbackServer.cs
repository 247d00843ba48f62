using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;

namespace GarreRio.Tests
{
	/// <summary>
	/// An HTTP server on 127.0.0.1 that keeps each request it gets and answers each path (query left
	/// off) from a table set by the test, other paths with the fallback answer (none: 404).
	/// </summary>
	sealed class LoopbackServer : IDisposable
	{
		readonly HttpListener _Listener = new HttpListener();
		readonly ConcurrentDictionary<string, byte[]> _Routes = new ConcurrentDictionary<string, byte[]>();
		readonly BlockingCollection<SentRequest> _Sent = new BlockingCollection<SentRequest>();
		readonly byte[] _Fallback;
		readonly int _FallbackStatus;
		/// <summary>The paths asked for, in order.</summary>
		public readonly ConcurrentQueue<string> Requested = new ConcurrentQueue<string>();
		/// <summary>Headers added to every answer.</summary>
		public readonly ConcurrentDictionary<string, string> ResponseHeaders = new ConcurrentDictionary<string, string>();

		public sealed class SentRequest
		{
			public string Method;
			public string RawUrl;
			public string Path;
			public string ContentType;
			public byte[] Body;
			public WebHeaderCollection Headers;
		}

		/// <summary>A server that answers every path not in the table with status and body (null: 404).</summary>
		public LoopbackServer(string fallbackBody = null, int fallbackStatus = 200)
		{
			_Fallback = fallbackBody == null ? null : System.Text.Encoding.UTF8.GetBytes(fallbackBody);
			_FallbackStatus = fallbackStatus;
			var socket = new TcpListener(IPAddress.Loopback, 0);
			socket.Start();
			var port = ((IPEndPoint)socket.LocalEndpoint).Port;
			socket.Stop();
			Url = "http://127.0.0.1:" + port + "/";
			_Listener.Prefixes.Add(Url);
			_Listener.Start();
			Task.Run(Serve);
		}

		/// <summary>The server's address, ending with '/'.</summary>
		public string Url { get; private set; }

		public void Answer(string path, byte[] body)
		{
			_Routes[path] = body;
		}

		public void Answer(string path, string body)
		{
			Answer(path, System.Text.Encoding.UTF8.GetBytes(body));
		}

		/// <summary>The next request, or null when none comes within the wait.</summary>
		public SentRequest Next(TimeSpan wait)
		{
			SentRequest sent;
			return _Sent.TryTake(out sent, wait) ? sent : null;
		}

		/// <summary>The next request; throws when none comes within 10 seconds.</summary>
		public SentRequest Received
		{
			get { return Next(TimeSpan.FromSeconds(10)) ?? throw new TimeoutException("no request arrived"); }
		}

		async Task Serve()
		{
			while (_Listener.IsListening) {
				HttpListenerContext context;
				try {
					context = await _Listener.GetContextAsync();
				} catch (Exception) {
					return;
				}
				var request = context.Request;
				var sent = new SentRequest {
					Method = request.HttpMethod,
					RawUrl = request.RawUrl,
					Path = request.Url.AbsolutePath,
					ContentType = request.ContentType,
					Headers = (WebHeaderCollection)request.Headers,
				};
				using (var memory = new MemoryStream()) {
					request.InputStream.CopyTo(memory);
					sent.Body = memory.ToArray();
				}
				Requested.Enqueue(sent.Path);
				byte[] bytes;
				var routed = _Routes.TryGetValue(sent.Path, out bytes);
				if (!routed)
					bytes = _Fallback;
				foreach (var header in ResponseHeaders)
					context.Response.AddHeader(header.Key, header.Value);
				if (bytes == null) {
					context.Response.StatusCode = 404;
				} else {
					context.Response.StatusCode = routed ? 200 : _FallbackStatus;
					context.Response.ContentLength64 = bytes.Length;
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				}
				context.Response.Close();
				_Sent.Add(sent);
			}
		}

		static readonly FieldInfo _ApiBaseUrl = typeof(SelreBex.ValdaLio.SportsBallConstants).GetField("_ApiBaseUrl", BindingFlags.NonPublic | BindingFlags.Static);

		/// <summary>Points the sports API (leagues, manifests) at this server until the result is disposed.</summary>
		public IDisposable ServeSportsApi()
		{
			var before = SelreBex.ValdaLio.SportsBallConstants.ApiBaseUrl;
			SelreBex.ValdaLio.SportsBallConstants.ApiBaseUrl = Url + "api/sports";
			return new Restore(() => _ApiBaseUrl.SetValue(null, before));
		}

		sealed class Restore : IDisposable
		{
			readonly Action _Undo;
			public Restore(Action undo) { _Undo = undo; }
			public void Dispose() { _Undo(); }
		}

		public void Dispose()
		{
			_Listener.Close();
		}
	}
}
