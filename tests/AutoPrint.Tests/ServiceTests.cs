/*
 * Checks the service's start-up and schedule handling against a fresh Installation. Tests write
 * schedule.txt, one "start time, two flags, interval minutes" entry per line, and reload it
 * through GetConfiguration or the timed configuration refresh. They then check the sorted
 * schedule, the next print time, activation and connectivity, and the interval that
 * GetIntervalToNextStartTime returns. The stopped web service is always started again so later
 * tests find it running.
 */
using System;
using System.Data;
using System.IO;
using Xunit;
using Zennerel.AutoPrint.Library;

namespace AutoPrint.Tests
{
	[Collection("AutoPrint")]
	public class ServiceTests
	{
		private readonly Installation installation;

		public ServiceTests(Installation installation)
		{
			this.installation = installation;
		}

		[Fact]
		public void StartLoadsTheScheduleStartsTheTimersAndChecksForUpdates()
		{
			// The entries are given out of order; the assertion below expects them sorted by
			// StartTime.
			installation.Reset("18:00 1 true 0\n07:10 0 false 0\n06:30 0 false 0\n");
			installation.StartService();
			AutoPrintMethods service = installation.Service;

			Assert.True(Installation.WaitFor(() => service.NextPrintTime != string.Empty, 30), "the print timer started");
			Assert.True(service.IsConnected);
			Assert.True(service.IsActive);
			Assert.Equal(new[] { "06:30", "07:10", "18:00" }, Array.ConvertAll(service.PrintSchedule.Select(), row => (string)row["StartTime"]));
			// The expected next time is 06:30 today, else 07:10, else 06:30 tomorrow; a time
			// within two minutes of now counts as passed. For example, at 06:29 the 06:30 entry is
			// too close, so 07:10 is expected; at 20:00 both have passed, so 06:30 tomorrow is
			// expected. The 18:00 entry is never expected.
			DateTime now = DateTime.Now;
			DateTime next = now.Date.AddHours(6.5);
			if (next <= now.AddMinutes(2))
			{
				next = now.Date.AddHours(7).AddMinutes(10);
			}
			if (next <= now.AddMinutes(2))
			{
				next = now.Date.AddDays(1).AddHours(6.5);
			}
			Assert.Equal(next.ToString("ddd MMM d yyyy hh:mm tt"), service.NextPrintTime);
			Assert.True(Installation.WaitFor(() => service.GetConfigurationValue("ClientVersion") == "1.0.0.0", 30), "the update check ran");
		}

		[Fact]
		public void StartWithoutActivationLeavesTheInstanceInactive()
		{
			installation.Reset("06:30 0 false 0\n", false);
			installation.StartService();
			installation.Service.GetConfiguration();

			Assert.False(installation.Service.IsActive);
			Assert.Equal(string.Empty, installation.Service.NextPrintTime);
		}

		[Fact]
		public void ConfigurationRefreshShowsTheNewSchedule()
		{
			installation.Reset("06:30 0 false 0\n");
			installation.SetConfig("ConfigurationUpdateInterval", "2000");
			installation.StartService();
			// The schedule changes after start, so only the two-step configuration refresh can
			// load it.
			File.WriteAllText(Path.Combine(installation.Data, "schedule.txt"), "00:00 0 true 15\n");

			// Equals(15) compares boxed values, so this passes only if the cell holds an Int32 of
			// 15.
			Assert.True(Installation.WaitFor(() => installation.Service.PrintSchedule.Rows[0]["IntervalPrintMinutes"].Equals(15), 30), "the refresh loaded the new schedule");
		}

		[Fact]
		public void LostWebServiceIsLoggedLocally()
		{
			installation.Reset("06:30 0 false 0\n");
			installation.StartService();
			installation.StopWebService();
			try
			{
				installation.Service.TestConnectivity();

				Assert.False(installation.Service.IsConnected);
				Assert.Contains("WebException", File.ReadAllText(Path.Combine(installation.Folder, "Debug.txt")));
			}
			finally
			{
				installation.StartWebService();
			}
		}

		[Fact]
		public void IntervalToNextStartTimeFollowsTheScheduleRules()
		{
			installation.Reset(string.Empty);
			installation.StartService();
			AutoPrintMethods service = installation.Service;
			DateTime now = DateTime.Now;

			// An empty schedule gives 0; an interval of 15 minutes gives 15 × 60000 = 900000.
			Assert.Equal(0d, IntervalFor(service, string.Empty));
			Assert.Equal(15 * 60000d, IntervalFor(service, "00:00 0 false 15\n"));
			// HH:mm drops the seconds, so the interval to an entry 30 minutes ahead can be up to a
			// minute short.
			Assert.InRange(IntervalFor(service, now.AddMinutes(30).ToString("HH:mm") + " 0 false 0\n"), 28 * 60000d, 31 * 60000d);
			// An entry 30 minutes ago rolls to tomorrow, about 23.5 hours away.
			Assert.InRange(IntervalFor(service, now.AddMinutes(-30).ToString("HH:mm") + " 0 false 0\n"), 23.5 * 3600000d - 2 * 60000d, 23.5 * 3600000d + 60000d);
		}

		/// <summary>
		/// The file must be written before GetConfiguration, or the interval reflects the previous
		/// schedule.
		/// </summary>
		private double IntervalFor(AutoPrintMethods service, string schedule)
		{
			File.WriteAllText(Path.Combine(installation.Data, "schedule.txt"), schedule);
			service.GetConfiguration();
			return service.GetIntervalToNextStartTime();
		}
	}
}
