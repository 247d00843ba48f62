using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace GarreRio.Tests.Content
{
	/// <summary>
	/// An HTTP server on 127.0.0.1 answering each request path (query left off) from a table set by
	/// the test; unknown paths get 404. It logs the paths asked for.
	/// </summary>
	sealed class WebServer : IDisposable
	{
		readonly HttpListener _Listener = new HttpListener();
		readonly ConcurrentDictionary<string, Func<HttpListenerRequest, byte[]>> _Routes = new ConcurrentDictionary<string, Func<HttpListenerRequest, byte[]>>();
		public readonly ConcurrentQueue<string> Requested = new ConcurrentQueue<string>();
		public readonly ConcurrentDictionary<string, string> ResponseHeaders = new ConcurrentDictionary<string, string>();

		public WebServer()
		{
			var socket = new TcpListener(IPAddress.Loopback, 0);
			socket.Start();
			var port = ((IPEndPoint)socket.LocalEndpoint).Port;
			socket.Stop();
			Url = "http://127.0.0.1:" + port;
			_Listener.Prefixes.Add(Url + "/");
			_Listener.Start();
			Task.Run(Serve);
		}

		public string Url { get; private set; }

		public void Answer(string path, byte[] body)
		{
			_Routes[path] = request => body;
		}

		public void Answer(string path, string body)
		{
			Answer(path, System.Text.Encoding.UTF8.GetBytes(body));
		}

		public void Answer(string path, Func<HttpListenerRequest, byte[]> respond)
		{
			_Routes[path] = respond;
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
				var path = context.Request.Url.AbsolutePath;
				Requested.Enqueue(path);
				Func<HttpListenerRequest, byte[]> respond;
				if (_Routes.TryGetValue(path, out respond)) {
					var bytes = respond(context.Request);
					foreach (var header in ResponseHeaders)
						context.Response.AddHeader(header.Key, header.Value);
					context.Response.StatusCode = 200;
					context.Response.ContentLength64 = bytes.Length;
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				} else {
					context.Response.StatusCode = 404;
				}
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			_Listener.Close();
		}
	}
}
