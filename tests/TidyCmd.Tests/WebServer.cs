/*
 * Serves the files of one folder over HTTP on a free loopback port, answering one request at a
 * time on a background task until Dispose closes the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TidyCmd.Tests
{
	/// <summary>
	/// Serves the files of a folder on 127.0.0.1 at a free port, with a content type by extension
	/// and 404 for a missing file.
	/// </summary>
	public class WebServer : IDisposable
	{
		private HttpListener mListener = new HttpListener();
		public String mBase;

		public WebServer(String dir)
		{
			// Port 0 lets the OS pick a free port, which is read back and released so HttpListener
			// can bind it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Int32 port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			mBase = "http://127.0.0.1:" + port + "/";
			mListener.Prefixes.Add(mBase);
			mListener.Start();
			Task.Run(() =>
			{
				while (mListener.IsListening)
				{
					HttpListenerContext context;
					try
					{
						// GetContext blocks until a request arrives; once Dispose closes the
						// listener it throws, and the return ends the task.
						context = mListener.GetContext();
					}
					catch (Exception)
					{
						return;
					}
					String path = Path.Combine(dir, context.Request.Url.AbsolutePath.TrimStart('/'));
					if (File.Exists(path))
					{
						Byte[] body = File.ReadAllBytes(path);
						context.Response.ContentType = path.EndsWith(".png") ? "image/png" : "text/html";
						context.Response.ContentLength64 = body.Length;
						context.Response.OutputStream.Write(body, 0, body.Length);
					}
					else
						context.Response.StatusCode = 404;
					context.Response.Close();
				}
			});
		}

		public void Dispose()
		{
			mListener.Close();
		}
	}
}
