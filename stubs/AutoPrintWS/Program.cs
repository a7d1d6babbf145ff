// Host of the AutoPrintWS stand-in (see AutoPrintWS.cs): xsp4 does not start with this Mono, so an
// HttpListener on 127.0.0.1 hands each request to an ASP.NET application domain (ApplicationHost and
// HttpRuntime), which runs AutoPrintWS.asmx.
//   mono bin/AutoPrintWS.exe <port> <data folder>
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace AutoPrintWSStandIn
{
	public class Program
	{
		public static void Main(string[] args)
		{
			string site = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
			Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
			host.SetDataFolder(Path.GetFullPath(args[1]));

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
			listener.Start();
			Console.WriteLine("AutoPrintWS stand-in at http://127.0.0.1:{0}/AutoPrintWS.asmx, data folder {1}", args[0], args[1]);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(delegate { Serve(host, context); });
			}
		}

		private static void Serve(Host host, HttpListenerContext context)
		{
			try
			{
				HttpListenerRequest request = context.Request;
				MemoryStream body = new MemoryStream();
				request.InputStream.CopyTo(body);
				string[] headers = new string[request.Headers.Count * 2];
				for (int i = 0; i < request.Headers.Count; i++)
				{
					headers[2 * i] = request.Headers.GetKey(i);
					headers[2 * i + 1] = request.Headers.Get(i);
				}

				Answer answer = host.Process(request.HttpMethod, request.Url.AbsolutePath, request.Url.Query.TrimStart('?'), headers, body.ToArray());
				context.Response.StatusCode = answer.Status;
				context.Response.ContentType = answer.ContentType;
				context.Response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
				context.Response.StatusCode = 500;
			}
			finally
			{
				context.Response.Close();
			}
		}
	}

	[Serializable]
	public class Answer
	{
		public int Status = 200;
		public string ContentType;
		public byte[] Body;
	}

	// Lives in the ASP.NET application domain.
	public class Host : MarshalByRefObject
	{
		public void SetDataFolder(string folder)
		{
			AutoPrintWS.DataFolder = folder;
		}

		public Answer Process(string verb, string path, string query, string[] headers, byte[] body)
		{
			WorkerRequest request = new WorkerRequest(verb, path, query, headers, body);
			HttpRuntime.ProcessRequest(request);
			request.Done.WaitOne();
			return request.Answer;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	internal class WorkerRequest : SimpleWorkerRequest
	{
		private string verb;
		private string[] headers;
		private byte[] body;
		private MemoryStream output = new MemoryStream();
		public Answer Answer = new Answer();
		public ManualResetEvent Done = new ManualResetEvent(false);

		public WorkerRequest(string verb, string path, string query, string[] headers, byte[] body) : base(path.TrimStart('/'), query, TextWriter.Null)
		{
			this.verb = verb;
			this.headers = headers;
			this.body = body;
		}

		public override string GetHttpVerbName()
		{
			return verb;
		}

		public override string GetKnownRequestHeader(int index)
		{
			return GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
		}

		public override string GetUnknownRequestHeader(string name)
		{
			for (int i = 0; i < headers.Length; i += 2)
			{
				if (string.Equals(headers[i], name, StringComparison.OrdinalIgnoreCase))
				{
					return headers[i + 1];
				}
			}
			return null;
		}

		public override byte[] GetPreloadedEntityBody()
		{
			return body;
		}

		public override bool IsEntireEntityBodyIsPreloaded()
		{
			return true;
		}

		/// <summary>
		/// Only the status code is kept; the description is dropped, and the listener sends its
		/// default reason phrase instead.
		/// </summary>
		public override void SendStatus(int statusCode, string statusDescription)
		{
			Answer.Status = statusCode;
		}

		/// <summary>
		/// Only Content-Type reaches the listener's response; every other response header ASP.NET
		/// sends, cookies included, is dropped, unlike a full ASP.NET host.
		/// </summary>
		public override void SendKnownResponseHeader(int index, string value)
		{
			if (index == HeaderContentType)
			{
				Answer.ContentType = value;
			}
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			output.Write(data, 0, length);
		}

		public override void FlushResponse(bool finalFlush)
		{
		}

		public override void EndOfRequest()
		{
			Answer.Body = output.ToArray();
			Done.Set();
		}
	}
}
