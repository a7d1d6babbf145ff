/*
 * Runs AutoPrintMethods as a Windows service that publishes it over .NET remoting, and lets the
 * same executable install or uninstall itself. Main branches on the first argument. "/install" and
 * "/uninstall" drive a TransactedInstaller around AutoPrintServiceInstaller. Any other argument
 * runs the service in the console until Enter is pressed. No arguments hands it to the service
 * control manager. The installer registers the service and removes it again.
 * EnhancedServiceInstaller starts the service once installation commits.
 */
using System;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Runtime.Remoting;
using System.Collections;
using System.Reflection;

using Zennerel.AutoPrint.Library;

namespace Zennerel.AutoPrint.Service
{
	public class AutoPrintService: ServiceBase
	{
		/// <summary>
		/// The one AutoPrintMethods instance: it is published to remote clients in the constructor,
		/// and its timers are driven by OnStart and OnStop.
		/// </summary>
		private AutoPrintMethods apm;

		public System.Runtime.Remoting.ObjRef AutoPrintMethodsRef;

		public AutoPrintService()
		{
			ServiceName = "AutoPrintService";
			CanStop = true;
			CanPauseAndContinue = false;
			CanHandlePowerEvent = false;
			CanShutdown = false;
			AutoLog = true;

			apm = new AutoPrintMethods();

			// The config path is built from the entry assembly's folder, so it does not depend on
			// the current working directory.
			string AutoPrintDir = Assembly.GetEntryAssembly().Location;
			AutoPrintDir = System.IO.Path.GetDirectoryName(AutoPrintDir);

			RemotingConfiguration.Configure(System.IO.Path.Combine(AutoPrintDir, "AutoPrintService.exe.config"));    
			// Publishes this same apm instance under the URI "AutoPrintMethods", using the
			// channels the config file set up just above.
			AutoPrintMethodsRef = RemotingServices.Marshal(apm, "AutoPrintMethods");
		}

		private static void Main(string[] args)
		{
			// The handler is attached before the service object is built, so failures in the
			// constructor's remoting setup are also logged.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

			if (args.Length > 0)
			{
				if (args[0] == "/install")
				{
					InstallService();
				}
				else if (args[0] == "/uninstall")
				{
					UninstallService();
				}
				else
				{
					// In console mode the same OnStart/OnStop path runs without the service
					// control manager, and Enter triggers the stop.
					AutoPrintService service = new AutoPrintService();
					service.OnStart(new string[0]);

					Console.ReadLine();

					service.OnStop();
				}
			}
			else
			{
				ServiceBase.Run(new AutoPrintService());
			}

		}

		private static void InstallService()
		{
			TransactedInstaller ti = new TransactedInstaller();
			AutoPrintServiceInstaller pi = new AutoPrintServiceInstaller();

			// /assemblypath tells the installer which executable to register as the service
			// binary.
			string[] cmdline = {String.Format("/assemblypath={0}", Assembly.GetExecutingAssembly().Location)};
			InstallContext ctx = new InstallContext(null, cmdline);
 
			ti.Installers.Add(pi);
			ti.Context = ctx;
			ti.Install(new Hashtable());
		}

		private static void UninstallService()
		{
			TransactedInstaller ti = new TransactedInstaller();
			AutoPrintServiceInstaller pi = new AutoPrintServiceInstaller();

			string[] cmdline = {String.Format("/assemblypath={0}", Assembly.GetExecutingAssembly().Location)};
			InstallContext ctx = new InstallContext(null, cmdline);
 
			ti.Installers.Add(pi);
			ti.Context = ctx;
			// Uninstall gets null as its saved state, while Install above starts from an empty
			// Hashtable.
			ti.Uninstall(null);
		}



		protected override void OnStart(string[] args)
		{
			apm.StartTimers();
			// The update check runs on a thread-pool thread, so OnStart returns without waiting
			// for it.
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(apm.CheckForUpdates));
		}

		protected override void OnStop()
		{
			apm.StopTimers();
		}
		
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// Any failure while writing the log is swallowed, so the handler itself never throws.
			try
			{
				string AutoPrintDir = Assembly.GetExecutingAssembly().Location;
				// Keeps the path up to and including its last backslash and appends "Debug.txt",
				// placing the log beside the assembly.
				AutoPrintDir = AutoPrintDir.Substring(0, AutoPrintDir.LastIndexOf("\\") + 1) + "Debug.txt";
		
				Exception ex = (Exception)e.ExceptionObject;

				using (System.IO.FileStream fs = System.IO.File.Open(AutoPrintDir, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Write))
				using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fs))
				{
					sw.WriteLine(DateTime.Now.ToString() + "  Unhandled Exception Caught.");
                    
					sw.WriteLine("Will Terminate?  " + e.IsTerminating.ToString());
					sw.WriteLine(ex.ToString());
					sw.WriteLine();
				}
			}
			catch { }
		}
	}

	[System.ComponentModel.RunInstaller(true)]
	public class AutoPrintServiceInstaller: System.Configuration.Install.Installer
	{
		
		private EnhancedServiceInstaller si;
		private ServiceProcessInstaller spi;

		public AutoPrintServiceInstaller()
		{
			si = new  EnhancedServiceInstaller();
			spi = new ServiceProcessInstaller();

			// The service process runs as LocalSystem and is set to start automatically.
			spi.Account = ServiceAccount.LocalSystem;
			si.ServiceName = "AutoPrintService";
			si.StartType = ServiceStartMode.Automatic;
			si.DisplayName = "AutoPrintService";

			Installers.Add(si);
			Installers.Add(spi);
		}


		/// <summary>
		/// The description is written only after base.Install has run and the service is found
		/// among the installed services. All errors here are ignored.
		/// </summary>
		public override void Install(IDictionary stateSaver)
		{
			base.Install(stateSaver);

			try
			{
				bool exists = false;
				ServiceController[] services;

				services = System.ServiceProcess.ServiceController.GetServices();
				// The loop ends at the first service whose name matches.
				for(int i=0; exists==false && i < services.Length; i++)
				{
					if(services[i].ServiceName == "AutoPrintService")
					{
						exists = true;
					}
				}

				if(exists)
				{
					//Add description
					try
					{
						Microsoft.Win32.RegistryKey sysKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("System\\CurrentControlSet\\Services\\" + si.ServiceName); 
						sysKey.SetValue("Description", "AutoPrint Service");
						sysKey.Close(); 
					}
					catch(System.Exception)
					{}
				}
			}
			catch{}
		}

		/// <summary>
		/// If the service is running, this asks it to stop and waits 30 seconds. On timeout it
		/// kills every process named AutoPrintService, with debug mode on. Errors are swallowed, so
		/// base.Uninstall always runs afterwards.
		/// </summary>
		public override void Uninstall(IDictionary savedState)
		{
			try
			{
				foreach (ServiceController cntrl in System.ServiceProcess.ServiceController.GetServices())
				{
					if (cntrl.ServiceName == "AutoPrintService")
					{
						if (cntrl.Status == ServiceControllerStatus.Stopped)
						{
							// An already stopped service needs no action, so the search ends.
							break;
						}

						cntrl.Stop();

						try
						{
							try 
							{
								cntrl.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
							}
							catch (System.ServiceProcess.TimeoutException)
							{
								System.Diagnostics.Process.EnterDebugMode();
								try
								{
									foreach (System.Diagnostics.Process myProc in System.Diagnostics.Process.GetProcessesByName("AutoPrintService"))
									{
										myProc.Kill();
									}
								}
								catch {}
								finally  
								{
									System.Diagnostics.Process.LeaveDebugMode();
								}
							}
							break;
						}
						finally
						{
							cntrl.Close();
						}
					}
				}
			}
			catch{}

			base.Uninstall(savedState);
		}

		protected override void OnBeforeRollback(IDictionary savedState)
		{
			base.OnBeforeRollback(savedState);

			// On rollback the service is stopped and removed through the same Uninstall path.
			this.Uninstall(savedState);
		}
		

	}

	//This class is used to work around the fact that ServiceInstall.Commit() just returns
	//instead of ever throwing InstallException.  There is also a bug in Basic installer causing
	//it to just return when not committing inside of a Setup project.
	public class EnhancedServiceInstaller : ServiceInstaller
	{
		public EnhancedServiceInstaller() : base()
		{
			// Commit itself does not report start failures, so this handler starts the service
			// after commit.
			this.Committed += new InstallEventHandler(EnhancedServiceInstaller_Committed);
		}

		private void EnhancedServiceInstaller_Committed(object sender, InstallEventArgs e) 
		{
			ServiceController controller = new ServiceController(this.ServiceName.ToString());
			try 
			{
				// Timing out while waiting for Running is ignored. Any other failure is rethrown
				// as an InstallException.
				if (controller.Status != ServiceControllerStatus.Running) 
				{
					controller.Start();
					controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
				}
			} 
			catch (System.ServiceProcess.TimeoutException) 
			{
			}
			catch (Exception ex) 
			{
				throw new InstallException("An error occurred in commit of install with error " + ex.ToString());
			}
			finally 
			{
				try 
				{
					controller.Close();
				} catch {}
			}

		}
	}
}
