using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Diagnostics;

namespace Zennerel.AutoPrint.Updates
{
	class AutoPrintUpdater
	{
		[STAThread]
        static void Main(string[] args)
        {
            // All update and target files are resolved next to this executable.
            string exe_directory = Assembly.GetEntryAssembly().Location;

            exe_directory = Path.GetDirectoryName(exe_directory);

            // error stays true while every check passes; a failed check sets it false, and each
            // later check is skipped once it is false.
            bool error = true;

            ServiceController sc = new ServiceController("AutoPrintService");

            try
            {
                // kill and AutoPrintClient.exe processes
                // note -    We need to use debug mode to kill AutoPrintClient
                //            processes which are not owned by the current logged
                //            in user.  However, this technique has the potential
                //            to interfere with all sorts of legit processes.
                //            Use this at your own risk.
                Process.EnterDebugMode();

                Process[] existing_processes = Process.GetProcessesByName("AutoPrintClient");

                for (int i = 0;  i < existing_processes.Length;  i++)
                {
                    try // in case it has already exited or isn't owned by the user and thus can't be terminated
                    {
                        existing_processes[i].Kill();
                    }
                    catch
                    {
                    }
                }

                Process.LeaveDebugMode();

                // attempt to free the AutoPrintService.exe by stopping the service
                bool in_debug = false;

                try
                {
                    if (sc.Status != ServiceControllerStatus.Stopped)
                    {
                        sc.Stop();
                    }

                    Process.EnterDebugMode();

                    existing_processes = Process.GetProcessesByName("AutoPrintService");

                    // in_debug turns true only once existing_processes holds the service
                    // processes, so the timeout handler below never acts on the earlier client
                    // list.
                    in_debug = true;

                    // Throws System.ServiceProcess.TimeoutException after 30 seconds, which is
                    // handled by the catch below.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));

                    // Only the first matching process is awaited, for up to 10 seconds after the
                    // service reports stopped.
                    if (existing_processes.Length > 0  &&  !existing_processes[0].WaitForExit(10000))
                    {
                        throw new System.ServiceProcess.TimeoutException();
                    }

                    Process.LeaveDebugMode();
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    // if the service won't stop normally, kill the process
                    if (in_debug)
                    {
                        Process.EnterDebugMode();

                        for (int i = 0;  i < existing_processes.Length;  i++)
                        {
                            try // in case it isn't owned by the user and thus can't be terminated
                            {
                                existing_processes[i].Kill();
                            }
                            catch
                            {
                            }

                            // Releases the handle whether or not Kill succeeded.
                            existing_processes[i].Close();
                        }

                        Process.LeaveDebugMode();
                    }
                }

		        // make sure all the files are there before beginning the copy process
		        try
		        {
			        if (!File.Exists(Path.Combine(exe_directory, "AutoPrintLib.dll.update")))
				        error = false;
			        if (error  &&  !File.Exists(Path.Combine(exe_directory, "AutoPrintService.exe.update")))
				        error = false;
                    if (error && !File.Exists(Path.Combine(exe_directory, "TallComponents.Imaging.dll.update")))
                        error = false;
                    if (error && !File.Exists(Path.Combine(exe_directory, "TallComponents.PDF.Rasterizer.dll.update")))
                        error = false;
			        if (error  &&  !File.Exists(Path.Combine(exe_directory, "AutoPrintClient.exe.update")))
				        error = false;

			        if (!error)
			        {
				        // at least one update file is missing
				        WriteErrorLog(Path.Combine(exe_directory, "UpdaterErrorLog.txt"), "Update Files Missing", "One or more of the expected update files does not exist.  All of the update files are required to perform an update.");
			        }
			        else
			        {
				        // make sure there aren't any files in use

                        // delay a few seconds to give the service executable a chance to shut down
                        if (FileInUse(Path.Combine(exe_directory, "AutoPrintService.exe")))
                        {
                            // A single 3-second pause; the in-use checks below do not retry.
                            System.Threading.Thread.Sleep(3000);
                        }

				        if (FileInUse(Path.Combine(exe_directory, "AutoPrintLib.dll")))
					        error = false;
				        if (error  &&  FileInUse(Path.Combine(exe_directory, "AutoPrintService.exe")))
					        error = false;
                        if (error  &&  FileInUse(Path.Combine(exe_directory, "TallComponents.Imaging.dll")))
                            error = false;
                        if (error  &&  FileInUse(Path.Combine(exe_directory, "TallComponents.PDF.Rasterizer.dll")))
                            error = false;
				        if (error  &&  FileInUse(Path.Combine(exe_directory, "AutoPrintClient.exe")))
					        error = false;

				        if (!error)
				        {
					        // at least one destination file is already in use
					        WriteErrorLog(Path.Combine(exe_directory, "UpdaterErrorLog.txt"), "File In Use", "One or more of the files to be updated is still in use and can not be updated.  All programs should be shut down and the update initiated again.");
				        }
				        else
				        {
					        // everything is ready to go, copy the files
					        CopyDeleteFile(Path.Combine(exe_directory, "AutoPrintService.exe.update"), Path.Combine(exe_directory, "AutoPrintService.exe"));
					        // If a copy throws, the catch below logs it; files copied before it
					        // stay replaced and the rest keep their old versions.
					        CopyDeleteFile(Path.Combine(exe_directory, "AutoPrintLib.dll.update"), Path.Combine(exe_directory, "AutoPrintLib.dll"));
					        CopyDeleteFile(Path.Combine(exe_directory, "TallComponents.Imaging.dll.update"), Path.Combine(exe_directory, "TallComponents.Imaging.dll"));
					        CopyDeleteFile(Path.Combine(exe_directory, "TallComponents.PDF.Rasterizer.dll.update"), Path.Combine(exe_directory, "TallComponents.PDF.Rasterizer.dll"));
					        CopyDeleteFile(Path.Combine(exe_directory, "AutoPrintClient.exe.update"), Path.Combine(exe_directory, "AutoPrintClient.exe"));
				        }
			        }

		        }
		        catch (Exception exc)
		        {
			        // Any failure here is logged and the service is still restarted.
			        WriteErrorLog(Path.Combine(exe_directory, "UpdaterErrorLog.txt"), exc.Message, exc.ToString());
		        }

                // restart the service
                sc.Start();
            }
            catch (Exception exc)
            {
                // make sure the service is running
                if (sc.Status != ServiceControllerStatus.Running)
                    sc.Start();

                // Reached when stopping the service or killing processes throws; the service is
                // restarted first if needed, then the error is logged.
                WriteErrorLog(Path.Combine(exe_directory, "UpdaterErrorLog.txt"), exc.Message, exc.ToString());
            }
            finally
            {
                sc.Close();
            }
        }

		static bool FileInUse(string filepath)
		{
			// this function attempts to perform an operation similar to DeleteFile to see if the file is physically locked.  
			// If we attempted to actually delete the file and it was not physically locked we would have a major problem.
			// Return True if the file is in use.  Return False if the file is not in use
			
			try
			{
				// Opening with FileShare.None fails with an IOException if any other handle is
				// open. A missing file counts as not in use.
				using (FileStream f = new FileStream(filepath,FileMode.Open,FileAccess.ReadWrite,FileShare.None))
				{}
				return false;
			}
			catch (System.IO.FileNotFoundException)
			{
				return false;
			}
			catch (System.IO.IOException)
			{
				return true;
			}
		}

		static void WriteErrorLog(string path, string short_data, string long_data)
		{
			try
			{
				// Append creates the log if it is missing. All errors are swallowed so logging
				// never throws into the caller.
				using(FileStream f = File.Open(path,FileMode.Append,FileAccess.Write,FileShare.Write))
				using(StreamWriter sw = new StreamWriter(f))
				{
					// Each entry is a timestamped summary line, the details, then a blank line.
					sw.WriteLine(DateTime.Now.ToString() + "  " + short_data);
					sw.WriteLine(long_data);
					sw.WriteLine();
				}
			}
			catch
			{
			}
		}

		// worst case, this will only call the file copy if the files aren't in use
		private static void CopyDeleteFile(string file_path_update, string file_path)
		{
			// The update file is deleted only after the copy succeeds. A failed delete is ignored,
			// so the .update file may remain.
			File.Copy(file_path_update, file_path, true);
			try{File.Delete(file_path_update);}catch{}
		}
	}
}
