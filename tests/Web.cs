/*
 * Serves registered byte arrays over HttpListener on a free loopback port, from a background
 * thread. Page can be chained and called after the server starts, since the table is synchronized.
 * Requests records "METHOD raw-url" for each request, so tests can check what the client fetched.
 * Dispose closes the listener, which makes GetContext throw and ends the serving loop.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Norsavo.RapidSitemaps.Tests
{
	/// <summary>
	/// A small web site on 127.0.0.1: each path answers its bytes with a fixed Last-Modified
	/// date; every other path is 404. The requests are logged.
	/// </summary>
	class Web : IDisposable
	{
		/// <summary>
		/// UTC kind, so tests compare it against LastUpdated.ToUniversalTime().
		/// </summary>
		public static readonly DateTime Modified = new DateTime(2006, 5, 4, 3, 2, 1, DateTimeKind.Utc);
		public readonly string Root;
		public readonly ArrayList Requests = ArrayList.Synchronized(new ArrayList());
		Hashtable c_pages = Hashtable.Synchronized(new Hashtable());
		HttpListener c_listener = new HttpListener();

		public Web()
		{
			Root = "http://127.0.0.1:" + Ui.FreePort() + "/";
			c_listener.Prefixes.Add(Root);
			c_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public Web Page(string path, string text)
		{
			return Page(path, Encoding.UTF8.GetBytes(text));
		}

		public Web Page(string path, byte[] bytes)
		{
			c_pages[path] = bytes;
			return this;
		}

		void Serve()
		{
			while (c_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = c_listener.GetContext();
				}
				catch
				{
					return;
				}
				Requests.Add(context.Request.HttpMethod + " " + context.Request.RawUrl);
				// Looked up by AbsolutePath, so a query string does not change the page served,
				// while the log above keeps RawUrl.
				byte[] bytes = (byte[])c_pages[context.Request.Url.AbsolutePath];
				HttpListenerResponse response = context.Response;
				if (bytes == null)
				{
					response.StatusCode = 404;
					bytes = new byte[0];
				}
				// Sent with 404 answers too, formatted with the "R" pattern as an HTTP date.
				response.AddHeader("Last-Modified", Modified.ToString("R"));
				response.ContentLength64 = bytes.Length;
				// HEAD gets the same Content-Length but no body.
				if (context.Request.HttpMethod != "HEAD")
					response.OutputStream.Write(bytes, 0, bytes.Length);
				response.Close();
			}
		}

		public void Dispose()
		{
			c_listener.Close();
		}
	}
}
