/*
 * End-to-end tests of the tray client on the X display. Each test resets the shared Installation
 * with its own schedule lines, usually starts the service, launches AutoPrintClient.exe and drives
 * it through Desktop. It then checks the screen, the client's config file and the web service's
 * data files. Each schedule line holds a start time, a day group, a print-summary flag and
 * interval minutes, the order in which GetConfiguration parses them. Every test kills all client
 * processes in finally, so a failed assertion leaves no window for the next test to find.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace AutoPrint.Tests
{
	/// <summary>
	/// Joining the AutoPrint collection gives these tests the one shared Installation. xunit runs
	/// the tests of one collection one at a time, which they need because they share the install
	/// folder, the data folder and the display.
	/// </summary>
	[Collection("AutoPrint")]
	public class ClientTests
	{
		private readonly Installation installation;

		public ClientTests(Installation installation)
		{
			this.installation = installation;
		}

		/// <summary>
		/// Starts the client in the install folder and returns at once; the caller decides whether
		/// to wait for it to exit.
		/// </summary>
		private Process StartClient(string runtime = "mono")
		{
			return Installation.Run(runtime, "AutoPrintClient.exe", installation.Folder);
		}

		// Mono tells other processes apart by their runtime's file name: a runtime named after the client.
		private string NamedRuntime()
		{
			string runtime = Path.Combine(installation.Folder, "AutoPrintClient");
			// The copy is waited for so the file exists before the client starts from it; Reset
			// deletes the install folder, so each test that needs the named runtime makes it
			// again.
			Installation.Run("cp", "/usr/bin/mono-sgen " + runtime, null).WaitForExit();
			return runtime;
		}

		[Fact]
		public void OneClientRunsInTheTrayAndASecondStartBringsItsWindowForward()
		{
			installation.Reset("06:30 0 false 0\n");
			installation.StartService();
			string runtime = NamedRuntime();
			try
			{
				StartClient(runtime);
				Assert.True(Desktop.Shows("AutoPrint"));
				Assert.Single(Desktop.TrayIcons());
				// Minimizing takes the window out of the --onlyvisible search, which the next line
				// waits for.
				Desktop.Output("xdotool", "windowminimize " + Desktop.Visible("AutoPrint")[0]);
				Assert.True(Desktop.Hides("AutoPrint"));

				// Started with the same named runtime, the second client must end on its own
				// within 60 seconds rather than keep running.
				Assert.True(StartClient(runtime).WaitForExit(60000), "the second start ends");

				// The first client's window is back and is still the only one titled AutoPrint,
				// and the tray still holds one icon, so the second start neither opened a window
				// nor left an icon.
				Assert.True(Desktop.Shows("AutoPrint"));
				Assert.Single(Desktop.Visible("AutoPrint"));
				Assert.Single(Desktop.TrayIcons());
			}
			finally
			{
				Desktop.CloseClients();
			}
		}

		[Fact]
		public void CancelHidesTheWindowAndADoubleClickOnTheTrayIconShowsItAgain()
		{
			installation.Reset("06:30 0 false 0\n");
			installation.StartService();
			try
			{
				StartClient(NamedRuntime());
				// The schedule's 06:30 entry shown as 06:30 AM means the window has its
				// configuration, so Cancel is not clicked on a half-built form.
				Assert.True(Desktop.Shows("06:30 AM"), "the window is loaded");
				Desktop.Click("Cancel");
				// Cancel leaves the client running in the tray, so the window is only hidden and
				// the tray icon can bring it back.
				Assert.True(Desktop.Hides("AutoPrint"));

				Desktop.DoubleClickTrayIcon();

				Assert.True(Desktop.Shows("AutoPrint"));
			}
			finally
			{
				Desktop.CloseClients();
			}
		}

		[Fact]
		public void ActivationAsksUntilUserPasswordAndPinAreRight()
		{
			// Inactive: instances.txt gets no line and GUID, PIN and User keep whatever the copied
			// config holds, so the client opens the activation dialog.
			installation.Reset("06:30 0 true 0\n", false);
			installation.StartService();
			try
			{
				StartClient();
				Assert.True(Desktop.Shows("Activate AutoPrint"));
				Desktop.Click("OK");
				// Two OK buttons are on screen: the activation dialog's own and the one in the
				// message box refusing the empty fields. Return then dismisses the message box.
				Assert.True(Installation.WaitFor(() => Desktop.Messages() == 2, 30), "an empty field is refused");
				Desktop.Keys("Return");

				// These are offsets inside the activation dialog for its three boxes, filled top
				// to bottom with user, password and PIN. The PIN 9999 matches no line of
				// accounts.txt, where the account's PIN is 1234.
				Desktop.Click("Activate AutoPrint", 150, 20);
				Desktop.Type("alice");
				Desktop.Click("Activate AutoPrint", 150, 48);
				Desktop.Type("secret");
				Desktop.Click("Activate AutoPrint", 150, 76);
				Desktop.Type("9999");
				Desktop.Click("OK");
				Assert.True(Installation.WaitFor(() => Desktop.Messages() == 2, 30), "a wrong PIN is refused");
				Desktop.Keys("Return");
				Assert.True(Desktop.Shows("Activate AutoPrint"));
				// A refused Setup stores no GUID in the config.
				Assert.Equal(string.Empty, installation.Config("GUID"));

				Desktop.Click("Activate AutoPrint", 150, 76);
				// End and four BackSpaces clear the four digits of the wrong PIN before the right
				// one is typed.
				Desktop.Keys("End BackSpace BackSpace BackSpace BackSpace");
				Desktop.Type("1234");
				Desktop.Click("OK");

				Assert.True(Desktop.Hides("Activate AutoPrint"));
				Assert.True(Desktop.Shows("Print Summary: On"));
				// Setup appended the new GUID with user and PIN to instances.txt, and the client
				// saved the same GUID to its config; IsActive is read from the service.
				Assert.Contains(installation.Config("GUID") + " alice 1234", installation.DataFile("instances.txt"));
				Assert.True(installation.Service.IsActive);
			}
			finally
			{
				Desktop.CloseClients();
			}
		}

		[Fact]
		public void TheWindowShowsTheScheduleAndVersion()
		{
			// Three entries over two day groups, each with the print summary on. Every expected
			// text is passed as the message, so a failure names the missing one.
			installation.Reset("06:30 1 true 0\n07:00 1 true 0\n09:00 2 true 0\n");
			installation.StartService();
			try
			{
				StartClient();

				Assert.True(Desktop.Shows("AutoPrint"));
				Assert.True(Desktop.Shows("Print Summary: On"));
				foreach (string text in new[] { "Weekdays", "06:30 AM", "07:00 AM", "09:00 AM", "None", "v1.0" })
				{
					Assert.True(Desktop.Shows(text), text);
				}
				// The service's next print time is used as the window name to search for, so the
				// client must show the very string the service reports.
				Assert.True(Desktop.Visible(installation.Service.NextPrintTime).Length > 0, "next print time");
			}
			finally
			{
				Desktop.CloseClients();
			}
		}

		[Fact]
		public void SaveNeedsAPrinterThenStoresPrinterAndCopies()
		{
			installation.Reset("06:30 0 false 0\n");
			installation.StartService();
			try
			{
				StartClient();
				Assert.True(Desktop.Shows("06:30 AM"), "the window is loaded");
				Desktop.Click("Save");
				// With no printer chosen, Save shows one message box, the only OK on screen, and
				// PRINTER stays empty in the config.
				Assert.True(Installation.WaitFor(() => Desktop.Messages() == 1, 30), "no printer is refused");
				Desktop.Keys("Return");
				Assert.Equal(string.Empty, installation.Config("PRINTER"));

				// Opens the printer list, closes it with Escape and moves the selection down one
				// entry, which the test expects to be the printer named PDF. The control whose
				// text is 1 is the copies box, raised to 2 by Up.
				Desktop.Click("Printer", 100, 25);
				Desktop.Keys("Escape Down");
				Desktop.Click("1", 10, 10);
				Desktop.Keys("Up");
				Desktop.Click("Save");

				// A valid Save hides the window and writes PRINTER and COPIES to the client
				// config.
				Assert.True(Desktop.Hides("AutoPrint"));
				Assert.Equal("PDF", installation.Config("PRINTER"));
				Assert.Equal("2", installation.Config("COPIES"));
			}
			finally
			{
				Desktop.CloseClients();
			}
		}

		[Fact]
		public void PrintNowPrintsTheQueueAndShowsWhenItLastPrinted()
		{
			installation.Reset("06:30 0 false 0\n");
			installation.SetConfig("PRINTER", "PDF");
			// Two queued files, epsilon.pdf and zeta.pdf; GetDocument hands them out in sorted
			// name order.
			installation.Queue("epsilon", "zeta");
			installation.StartService();
			try
			{
				StartClient();
				// NextPrintTime stays empty until the service has its schedule, so this wait makes
				// sure there is a non-empty string to look for on screen.
				Assert.True(Installation.WaitFor(() => installation.Service.NextPrintTime != string.Empty, 30));
				Assert.True(Desktop.Shows(installation.Service.NextPrintTime), "the window is loaded");

				Desktop.Click("Print Now");

				// Waits until both documents are counted and no print run is still going. By then
				// MarkDocumentPrinted has moved each file out of the queue folder into printed.
				Assert.True(Installation.WaitFor(() => installation.Service.DocumentsPrinted == 2 && !installation.Service.IsPrinting, 90), "printed");
				Assert.Empty(Directory.GetFiles(Path.Combine(installation.Data, "queue")));
				// The Print Now command is logged through LogEvent, which appends it to
				// events.log.
				Assert.Contains("User initiated a command to 'Print Now'.", installation.DataFile("events.log"));
				Assert.True(Desktop.Shows(installation.Service.LastPrinted), "last printed");
			}
			finally
			{
				Desktop.CloseClients();
			}
		}

		[Fact]
		public void APrintNowThatFindsTheInstanceInactiveAsksForActivation()
		{
			installation.Reset("06:30 0 false 0\n");
			installation.SetConfig("PRINTER", "PDF");
			installation.StartService();
			try
			{
				StartClient();
				Assert.True(Desktop.Shows("06:30 AM"), "the window is loaded");
				// Emptying instances.txt after the window has loaded makes the web service refuse
				// the configured GUID as unknown on the next call.
				File.WriteAllText(Path.Combine(installation.Data, "instances.txt"), string.Empty);

				Desktop.Click("Print Now");

				// The refused Print Now brings up the activation dialog and clears the stored
				// GUID.
				Assert.True(Desktop.Shows("Activate AutoPrint"));
				Assert.Equal(string.Empty, installation.Config("GUID"));
			}
			finally
			{
				Desktop.CloseClients();
			}
		}

		[Fact]
		public void AStartWithoutTheServiceSaysSoAndEnds()
		{
			// Reset stops the service and nothing starts it again, so the client finds no service.
			// It shows one message box, and after Return it must exit within 30 seconds.
			installation.Reset("06:30 0 false 0\n");
			Process client = StartClient();
			try
			{
				Assert.True(Installation.WaitFor(() => Desktop.Messages() == 1, 30), "the client says the service is not running");
				Desktop.Keys("Return");

				Assert.True(client.WaitForExit(30000), "the client ends");
			}
			finally
			{
				Desktop.CloseClients();
			}
		}
	}
}
