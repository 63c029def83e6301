// Stand-in for the game's web server, on loopback: any GET gets a small page (and a session cookie
// when the request had none), a POST to deviceapi.aspx gets 200; each request is printed with its
// method, path and query, and its uid, Cookie and User-Agent headers.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace GameServer
{
	public class Server
	{
		readonly HttpListener _listener = new HttpListener ();
		public readonly List<string> Requests = new List<string> ();

		public Server (int port)
		{
			_listener.Prefixes.Add (string.Format ("http://127.0.0.1:{0}/", port));
			_listener.Start ();
			Task.Run (Serve);
		}

		public void Stop () { _listener.Close (); }

		async Task Serve ()
		{
			while (_listener.IsListening) {
				HttpListenerContext context;
				try {
					context = await _listener.GetContextAsync ();
				} catch (Exception) {
					return;
				}
				var request = context.Request;
				var line = string.Format ("{0} {1} uid:{2} Cookie:{3} User-Agent:{4}", request.HttpMethod, request.Url.PathAndQuery,
					request.Headers["uid"], request.Headers["Cookie"], request.UserAgent);
				lock (Requests) Requests.Add (line);
				Console.WriteLine ("game server: " + line);
				var response = context.Response;
				var page = "OK";
				if (request.HttpMethod == "POST") {
					response.StatusCode = request.Url.AbsolutePath.EndsWith ("/deviceapi.aspx") ? 200 : 404;
				} else {
					if (request.Headers["Cookie"] == null)
						response.AppendHeader ("Set-Cookie", "session=" + Guid.NewGuid ().ToString ("N") + "; path=/");
					page = string.Format ("<html><head><title>{0}</title></head><body>{1}</body></html>", request.Url.AbsolutePath.TrimStart ('/'), WebUtility.HtmlEncode (request.Url.PathAndQuery));
				}
				var body = Encoding.UTF8.GetBytes (page);
				response.ContentType = "text/html";
				response.OutputStream.Write (body, 0, body.Length);
				response.Close ();
			}
		}

		public static void Main (string[] args)
		{
			var port = args.Length > 0 ? int.Parse (args[0]) : 8080;
			new Server (port);
			Console.WriteLine ("game server on http://127.0.0.1:{0}/ (Ctrl+C stops it)", port);
			System.Threading.Thread.Sleep (System.Threading.Timeout.Infinite);
		}
	}
}
