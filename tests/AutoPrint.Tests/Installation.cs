/*
 * Sets up the shared environment for the UI tests as an xunit collection fixture. One instance
 * lives for the whole AutoPrint collection; it loads the client's remoting configuration into the
 * test process and starts the web service on port 8780 over the Data folder. Each test calls Reset
 * to rebuild the install and data folders, which stops any running service first because the
 * service runs from the install folder. StartService then launches the service and waits until it
 * answers. Dispose stops the service and the web service, and Run and WaitFor are the process and
 * polling helpers the other test classes use too.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using System.Xml;
using Xunit;
using Zennerel.AutoPrint.Library;

namespace AutoPrint.Tests
{
	/// <summary>
	/// The collection name ties the Collection attribute on ClientTests to this fixture.
	/// </summary>
	[CollectionDefinition("AutoPrint")]
	public class AutoPrintCollection : ICollectionFixture<Installation>
	{
	}

	// A copy of the install folder, the AutoPrintWS stand-in on a data folder of its own, and the service
	// started from the copy under mono-service; the test process reaches it with the client's remoting config.
	public class Installation : IDisposable
	{
		/// <summary>
		/// Reset writes this fixed GUID to both instances.txt and the client config, so the web
		/// service knows the instance from the start.
		/// </summary>
		public const string Guid = "5b1c1e8e-0000-4000-8000-000000000001";
		/// <summary>
		/// Three folders above the test binaries; the install and stubs folders are looked up under
		/// it.
		/// </summary>
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));
		public static readonly string Updates = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates");
		/// <summary>
		/// The folder PDF under the home directory, where Pdf looks for what the printer wrote.
		/// </summary>
		public static readonly string Printed = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
		/// <summary>
		/// These are fixed paths, so a new run reuses the folders an earlier one left, and Reset
		/// deletes them first.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "autoprint-tests", "install");
		public readonly string Data = Path.Combine(Path.GetTempPath(), "autoprint-tests", "data");
		private Process webService;

		public Installation()
		{
			// Loaded from the repository's install folder because Folder may not exist yet, with
			// the security check turned off by the second argument. From then on, AutoPrintMethods
			// objects in this process are handled as the client's config directs.
			RemotingConfiguration.Configure(Path.Combine(Root, "install", "AutoPrintClient.exe.config"), false);
			// Created before the web service starts, because the web service is given this folder
			// for its data files.
			Directory.CreateDirectory(Data);
			StartWebService();
		}

		public AutoPrintMethods Service
		{
			// A new object on every read; each test reaches the service through it.
			get { return new AutoPrintMethods(); }
		}

		// A fresh install folder and data folder; an active instance unless told otherwise.
		public void Reset(string schedule, bool active = true)
		{
			// Stopped first because the service runs from Folder and reads its config there.
			StopService();
			foreach (string folder in new[] { Folder, Data })
			{
				if (Directory.Exists(folder))
				{
					Directory.Delete(folder, true);
				}
				Directory.CreateDirectory(folder);
			}
			// Only the top-level files of install are copied.
			foreach (string file in Directory.GetFiles(Path.Combine(Root, "install")))
			{
				File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
			}
			// The only account; Setup accepts just this exact user, password and PIN.
			File.WriteAllText(Path.Combine(Data, "accounts.txt"), "alice secret 1234\n");
			File.WriteAllText(Path.Combine(Data, "schedule.txt"), schedule);
			if (active)
			{
				// Written in the order GUID, user, PIN, which is the order the web service's Known
				// compares.
				File.WriteAllText(Path.Combine(Data, "instances.txt"), Guid + " alice 1234\n");
				SetConfig("GUID", Guid);
				SetConfig("PIN", "1234");
				SetConfig("User", "alice");
			}
		}

		/// <summary>
		/// The key must already have an add element in appSettings. Otherwise SelectSingleNode
		/// gives null and the SetAttribute call throws.
		/// </summary>
		public void SetConfig(string key, string value)
		{
			string path = Path.Combine(Folder, "AutoPrintClient.exe.config");
			XmlDocument config = new XmlDocument();
			config.Load(path);
			((XmlElement)config.SelectSingleNode("configuration/appSettings/add[@key='" + key + "']")).SetAttribute("value", value);
			config.Save(path);
		}

		public string Config(string key)
		{
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(Folder, "AutoPrintClient.exe.config"));
			return config.SelectSingleNode("configuration/appSettings/add[@key='" + key + "']/@value").Value;
		}

		public string DataFile(string name)
		{
			string path = Path.Combine(Data, name);
			// A missing file reads as empty, so Contains assertions fail instead of throwing.
			return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
		}

		public void Queue(params string[] texts)
		{
			Directory.CreateDirectory(Path.Combine(Data, "queue"));
			foreach (string text in texts)
			{
				// Each text becomes a file named after it with .pdf, a one-page PDF reading Result
				// followed by the text.
				File.WriteAllBytes(Path.Combine(Data, "queue", text + ".pdf"), Pdf.WithText(text));
			}
		}

		public void StartService()
		{
			// Waits only for the mono-service command. Whether the service is up is then polled
			// through Answers for up to 30 seconds.
			Run("mono-service", "-d:" + Folder + " AutoPrintService.exe", null).WaitForExit();
			Assert.True(WaitFor(Answers, 30), "the service answers");
		}

		public bool Answers()
		{
			try
			{
				// Any exception, such as a refused connection while the service is still starting,
				// counts as not answering. KeepAlive only gives the property read a use, since C#
				// won't take it alone as a statement.
				GC.KeepAlive(Service.IsConnected);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		// SIGTERM: mono-service stops the service and removes its lock file (no service starts while it is there);
		// one that dies before it can leaves the file behind.
		public void StopService()
		{
			string lockFile = Path.Combine(Path.GetTempPath(), "AutoPrintService.exe.lock");
			if (File.Exists(lockFile))
			{
				string pid = File.ReadAllText(lockFile).Trim();
				string stat = "/proc/" + pid + "/stat";
				// After SIGTERM it waits for the process to vanish or turn zombie (Z after the
				// name in /proc stat), then up to 2 seconds for mono-service to drop the lock. It
				// deletes the lock regardless, so the next start isn't blocked.
				Run("kill", "-TERM " + pid, null).WaitForExit();
				WaitFor(() => !File.Exists(stat) || File.ReadAllText(stat).Contains(") Z "), 30);
				WaitFor(() => !File.Exists(lockFile), 2);
				File.Delete(lockFile);
			}
		}

		public void StartWebService()
		{
			webService = Run("mono", Path.Combine(Root, "stubs", "AutoPrintWS", "bin", "AutoPrintWS.exe") + " 8780 " + Data, null);
			// Ready once a TCP connection to port 8780 succeeds, tried for up to 30 seconds.
			Assert.True(WaitFor(() => { try { new TcpClient("127.0.0.1", 8780).Close(); return true; } catch (SocketException) { return false; } }, 30), "the web service stand-in listens");
		}

		public void StopWebService()
		{
			webService.Kill();
			webService.WaitForExit();
		}

		public static Process Run(string file, string arguments, string folder)
		{
			ProcessStartInfo info = new ProcessStartInfo(file, arguments);
			info.UseShellExecute = false;
			// A null folder means the test process's current directory. The process is returned
			// without waiting.
			info.WorkingDirectory = folder ?? Environment.CurrentDirectory;
			return Process.Start(info);
		}

		public static bool WaitFor(Func<bool> condition, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			// The condition is tested before any sleep, so one that is already true returns at
			// once. Otherwise it is retried every 250 ms until the deadline, about 120 tries for
			// 30 seconds, and then the method returns false.
			while (!condition())
			{
				if (DateTime.Now > end)
				{
					return false;
				}
				Thread.Sleep(250);
			}
			return true;
		}

		public void Dispose()
		{
			// The service is stopped before the web service.
			StopService();
			StopWebService();
		}
	}
}
