// Stand-in for the Windows service manager (the SCM side of System.ServiceProcess), which these machines
// lack: Mono's own ServiceController throws NotImplementedException off Windows. Backed by Mono's service
// host: a service <name> runs while mono-service runs <name>.exe, that is while the pid in its lock file
// /tmp/<name>.exe.lock is alive. Only what AutoPrintClient and AutoPrintUpdater call.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StartPending = 2,
		Running = 4
	}

	public class TimeoutException : SystemException
	{
		public TimeoutException() : base("Time out has expired and the operation has not been completed.")
		{
		}
	}

	public class ServiceController
	{
		private string name;

		public ServiceController(string name)
		{
			this.name = name;
		}

		private string LockFile
		{
			get
			{
				return Path.Combine(Path.GetTempPath(), name + ".exe.lock");
			}
		}

		private int Pid
		{
			get
			{
				try
				{
					int pid = Convert.ToInt32(File.ReadAllText(LockFile).Trim());
					return Alive(pid) ? pid : 0;
				}
				catch
				{
					return 0;
				}
			}
		}

		// A process that has ended but was not reaped yet (a zombie, state Z) is not alive.
		private static bool Alive(int pid)
		{
			string stat = "/proc/" + pid + "/stat";
			return File.Exists(stat) && File.ReadAllText(stat).Split(')')[1].Trim()[0] != 'Z';
		}

		public ServiceControllerStatus Status
		{
			get
			{
				return Pid != 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
			}
		}

		public void Start()
		{
			string folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			Run("mono-service", string.Format("-d:\"{0}\" \"{1}.exe\"", folder, name));
		}

		public void Stop()
		{
			int pid = Pid;
			if (pid != 0)
			{
				Run("kill", "-TERM " + pid);
			}
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
		{
			DateTime end = DateTime.Now.Add(timeout);
			while (Status != desiredStatus)
			{
				if (DateTime.Now > end)
				{
					throw new TimeoutException();
				}
				Thread.Sleep(250);
			}
		}

		public void Close()
		{
		}

		private static void Run(string file, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(file, arguments);
			info.UseShellExecute = false;
			using (Process process = Process.Start(info))
			{
				process.WaitForExit();
			}
		}
	}
}
