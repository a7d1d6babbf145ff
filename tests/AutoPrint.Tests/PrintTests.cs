/*
 * Drives the installed print service end to end. Each test resets the shared Installation with a
 * schedule, sets the printer, queues named documents and starts the service. It then polls with
 * WaitFor until printed output, moved files or mail appear. A print is started either by hand with
 * Print(true) or by the schedule itself, and results are read from service properties and from
 * files under the data folder.
 */
using System.IO;
using Xunit;
using Zennerel.AutoPrint.Library;

namespace AutoPrint.Tests
{
	/// <summary>
	/// Tests in one xUnit collection never run in parallel, so they can share this one Installation
	/// that each test resets.
	/// </summary>
	[Collection("AutoPrint")]
	public class PrintTests
	{
		private readonly Installation installation;

		public PrintTests(Installation installation)
		{
			this.installation = installation;
		}

		[Fact]
		public void PrintNowPrintsEveryQueuedDocumentAndTheSummary()
		{
			installation.Reset("06:30 0 true 0\n");
			installation.SetConfig("PRINTER", "PDF");
			installation.Queue("alpha", "beta");
			installation.StartService();
			AutoPrintMethods service = installation.Service;
			Assert.True(Installation.WaitFor(() => service.IsActive, 30));
			// The snapshot lets the wait count only new output: two queued documents plus one
			// summary makes 3.
			var before = Pdf.Printed();

			Assert.True(service.Print(true));

			// Requiring !IsPrinting as well as the count keeps the check from passing while a run
			// is still in progress.
			Assert.True(Installation.WaitFor(() => !service.IsPrinting && Pdf.NewSince(before).Length == 3, 90), "two documents and the summary printed");
			Assert.Equal(2, service.DocumentsPrinted);
			Assert.NotEqual(string.Empty, service.LastPrinted);
			Assert.Empty(Directory.GetFiles(Path.Combine(installation.Data, "queue")));
			Assert.StartsWith("Printed to printer: PDF.", installation.DataFile("printed/alpha.pdf.txt"));
			Assert.StartsWith("Printed to printer: PDF.", installation.DataFile("printed/beta.pdf.txt"));
			string printed = string.Join(" | ", System.Array.ConvertAll(Pdf.NewSince(before), Pdf.Text));
			Assert.Contains("alpha", printed);
			Assert.Contains("beta", printed);
			Assert.Contains("Documents Printed: 2", printed);
			Assert.Contains("Documents Printed: 2", installation.DataFile("events.log"));
		}

		[Fact]
		public void TheScheduleStartsThePrintByItself()
		{
			installation.Reset("00:00 0 false 1\n");
			installation.SetConfig("PRINTER", "PDF");
			installation.Queue("gamma");
			installation.StartService();
			AutoPrintMethods service = installation.Service;
			Assert.True(Installation.WaitFor(() => service.NextPrintTime != string.Empty, 30));
			string first = service.NextPrintTime;

			Assert.True(Installation.WaitFor(() => File.Exists(Path.Combine(installation.Data, "printed", "gamma.pdf")), 150), "the scheduled run printed the document");
			Assert.True(Installation.WaitFor(() => service.NextPrintTime != first, 30), "the next print time moved on");
		}

		[Fact]
		public void APrintFailureIsLoggedAndMailed()
		{
			installation.Reset("06:30 0 false 0\n");
			// A printer name that does not exist makes the run fail.
			installation.SetConfig("PRINTER", "NoSuchPrinter");
			installation.Queue("delta");
			installation.StartService();
			AutoPrintMethods service = installation.Service;
			Assert.True(Installation.WaitFor(() => service.IsActive, 30));

			// The return value is not checked because this print is expected to fail.
			service.Print(true);

			// A non-empty outbox.txt is the sign that the failure mail was written.
			Assert.True(Installation.WaitFor(() => installation.DataFile("outbox.txt") != string.Empty, 90), "the failure was mailed");
			Assert.Contains("An error occurred while printing a document.", installation.DataFile("events.log"));
			Assert.Contains("problem printing patient results", installation.DataFile("outbox.txt"));
			Assert.True(File.Exists(Path.Combine(installation.Folder, "Debug.txt")));
			// After the failure the document is still in the queue rather than under printed.
			Assert.True(File.Exists(Path.Combine(installation.Data, "queue", "delta.pdf")));
		}
	}
}
