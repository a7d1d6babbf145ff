/*
 * Tests the self-update path. Downloaded() places a newer build and the updater in the data
 * folder's updates directory. It then starts the service and waits for HaveUpdates. Later checks
 * inspect file versions in the install folder, the .update copies beside the installed files, the
 * lock file in the temp path, and whether the service answers after the updater runs.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using Zennerel.AutoPrint.Library;

namespace AutoPrint.Tests
{
	[Collection("AutoPrint")]
	public class UpdateTests
	{
		/// <summary>
		/// These files are installed as ".update" copies and then swapped in; AutoPrintUpdater.exe
		/// is handled apart from them.
		/// </summary>
		private static readonly string[] Files = { "AutoPrintClient.exe", "AutoPrintService.exe", "AutoPrintLib.dll", "TallComponents.Imaging.dll", "TallComponents.PDF.Rasterizer.dll" };
		private readonly Installation installation;

		public UpdateTests(Installation installation)
		{
			this.installation = installation;
		}

		private string Version(string file)
		{
			return FileVersionInfo.GetVersionInfo(Path.Combine(installation.Folder, file)).FileVersion;
		}

		// The newer build at the web service, and the service downloading it.
		private AutoPrintMethods Downloaded()
		{
			installation.Reset("06:30 0 false 0\n");
			Directory.CreateDirectory(Path.Combine(installation.Data, "updates"));
			foreach (string file in new[] { "AutoPrintUpdater.exe" }.Concat(Files))
			{
				File.Copy(Path.Combine(Installation.Updates, file), Path.Combine(installation.Data, "updates", file));
			}
			installation.StartService();
			AutoPrintMethods service = installation.Service;
			// HaveUpdates turns true only once the download has finished.
			Assert.True(Installation.WaitFor(() => service.HaveUpdates, 60), "the service downloaded the update");
			return service;
		}

		[Fact]
		public void TheServiceDownloadsTheUpdateAndTheUpdater()
		{
			Downloaded();

			foreach (string file in Files)
			{
				Assert.Equal("1.1.0.0", FileVersionInfo.GetVersionInfo(Path.Combine(installation.Folder, file + ".update")).FileVersion);
				Assert.Equal("1.0.0.0", Version(file));
			}
			// The updater itself is replaced directly, with no ".update" copy.
			Assert.Equal("1.1.0.0", Version("AutoPrintUpdater.exe"));
			Assert.Equal("1.1.0.0", installation.Config("UpdaterVersion"));
		}

		[Fact]
		public void TheUpdaterPutsTheUpdateInPlaceAndStartsTheServiceAgain()
		{
			AutoPrintMethods service = Downloaded();
			// The lock file's content is captured so that a change after the update shows a new
			// service run.
			string before = File.ReadAllText(Path.Combine(Path.GetTempPath(), "AutoPrintService.exe.lock"));

			service.UpdateClient();


			// The version alone is not enough; Answers shows the restarted service is responding.
			Assert.True(Installation.WaitFor(() => Version("AutoPrintService.exe") == "1.1.0.0" && installation.Answers(), 90), "updated and running again");
			foreach (string file in Files)
			{
				Assert.Equal("1.1.0.0", Version(file));
				Assert.False(File.Exists(Path.Combine(installation.Folder, file + ".update")));
			}
			Assert.NotEqual(before, File.ReadAllText(Path.Combine(Path.GetTempPath(), "AutoPrintService.exe.lock")));
		}

		[Fact]
		public void AMissingUpdateFileIsLoggedAndTheServiceRunsAgain()
		{
			Downloaded();
			// Removing one ".update" file makes the updater's check for update files fail.
			File.Delete(Path.Combine(installation.Folder, "AutoPrintLib.dll.update"));

			Assert.True(Installation.Run("mono", "AutoPrintUpdater.exe", installation.Folder).WaitForExit(90000));

			Assert.Contains("Update Files Missing", File.ReadAllText(Path.Combine(installation.Folder, "UpdaterErrorLog.txt")));
			// With a file missing, the client is left at its old version.
			Assert.Equal("1.0.0.0", Version("AutoPrintClient.exe"));
			Assert.True(Installation.WaitFor(installation.Answers, 60), "the service runs again");
		}
	}
}
