using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace GarreRio.Tests
{
	/// <summary>A one-request HTTP server on 127.0.0.1 that records what the client sent and answers as told.</summary>
	sealed class LoopbackServer : IDisposable
	{
		readonly HttpListener _Listener = new HttpListener();
		readonly Task<SentRequest> _Received;

		public sealed class SentRequest
		{
			public string Method;
			public string RawUrl;
			public string ContentType;
			public byte[] Body;
			public WebHeaderCollection Headers;
		}

		public LoopbackServer(string responseBody = "{}", IDictionary<string, string> responseHeaders = null, int status = 200)
		{
			var port = FreePort();
			Url = "http://127.0.0.1:" + port + "/";
			_Listener.Prefixes.Add(Url);
			_Listener.Start();
			_Received = Task.Run(async () => {
				var context = await _Listener.GetContextAsync();
				var sent = new SentRequest {
					Method = context.Request.HttpMethod,
					RawUrl = context.Request.RawUrl,
					ContentType = context.Request.ContentType,
					Headers = (WebHeaderCollection)context.Request.Headers,
				};
				using (var memory = new MemoryStream()) {
					context.Request.InputStream.CopyTo(memory);
					sent.Body = memory.ToArray();
				}
				if (responseHeaders != null)
					foreach (var header in responseHeaders)
						context.Response.AddHeader(header.Key, header.Value);
				var bytes = System.Text.Encoding.UTF8.GetBytes(responseBody);
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
				return sent;
			});
		}

		public string Url { get; private set; }

		public SentRequest Received
		{
			get {
				if (!_Received.Wait(TimeSpan.FromSeconds(10)))
					throw new TimeoutException("no request arrived");
				return _Received.Result;
			}
		}

		static int FreePort()
		{
			var socket = new TcpListener(IPAddress.Loopback, 0);
			socket.Start();
			var port = ((IPEndPoint)socket.LocalEndpoint).Port;
			socket.Stop();
			return port;
		}

		public void Dispose()
		{
			_Listener.Close();
		}
	}
}
