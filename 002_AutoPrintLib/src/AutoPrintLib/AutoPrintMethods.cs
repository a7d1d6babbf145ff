/*
 * Runs an unattended print client. It reads its settings from the client's .config file, talks to
 * the remote print service through AutoPrintWS, and prints the PDF documents the service hands
 * out. Two non-repeating timers drive the work: t_config refreshes the schedule and checks for
 * software updates, and t_print calls Print, which queues mPrint on the thread pool; a scheduled
 * run re-arms t_print through SetAndStartPrintTimer. Most web calls record reachability in
 * is_connected, and GetConfiguration and ClearOldDocuments treat an ErrorNumber above zero as an
 * inactive instance. Nothing prints on schedule until StartTimers has run.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using Utils;
using Zennerel.AutoPrint.Library.Zennerel.AutoPrintWS;

namespace Zennerel.AutoPrint.Library
{
	/// <summary>
	/// Derives from MarshalByRefObject, so callers in another application domain reach this one
	/// instance by reference; each shared flag has its own lock object, while locker serializes the
	/// larger operations.
	/// </summary>
	public class AutoPrintMethods : MarshalByRefObject
	{
		/// <summary>
		/// In-memory copy of AutoPrintClient.exe.config; every read and write goes through
		/// lock_config, and every SetConfigurationValue saves the whole document back to disk.
		/// </summary>
		private XmlDocument config;
		/// <summary>
		/// Table 0 of the last successful GetConfiguration; while it is null
		/// GetIntervalToNextStartTime returns 0 and the print timer stays unarmed.
		/// </summary>
		private DataTable schedule;
		/// <summary>
		/// Set by printDocument_EndPrint and polled by mPrint through get_printed to learn that the
		/// spooled job finished.
		/// </summary>
		private bool printed;
		private bool is_printing;
		private bool is_active;
		/// <summary>
		/// page_index and document are shared: mPrint loads each PDF and resets the index, and
		/// printPage draws document.Pages[page_index] and advances it.
		/// </summary>
		private int page_index;
		private TallComponents.PDF.Rasterizer.Document document;
		private bool have_update;
		private bool is_connected;
		/// <summary>
		/// Stops a second CheckForUpdates from running while one is under way; read and written
		/// only under lock_upd_chk.
		/// </summary>
		private bool is_dwnlding;
		private int docs_printed;
		/// <summary>
		/// prn_sum_page and prn_interval are copied from the first schedule row: whether a summary
		/// page follows each run, and a fixed repeat interval in minutes where 0 means follow the
		/// StartTime rows.
		/// </summary>
		private bool prn_sum_page;
		private int prn_interval;
		/// <summary>
		/// StartTimers sets AutoReset to false on both timers, so each fires once and must be
		/// re-armed: t_config by GetConfigurationAndUpdates restarting the timers, t_print by
		/// SetAndStartPrintTimer.
		/// </summary>
		private System.Timers.Timer t_config = new System.Timers.Timer();
		private System.Timers.Timer t_print = new System.Timers.Timer();
		/// <summary>
		/// Starts true, and only StartTimers clears it, and only when the service is reachable; the
		/// print loop and t_print_Elapsed check it to end early.
		/// </summary>
		private bool stopped = true;
		/// <summary>
		/// C# lock is re-entrant, so a method holding locker can call others that take it again on
		/// the same thread without blocking.
		/// </summary>
		private object locker = new object();
		private object lock_printed = new object();
		private object lock_isprint = new object();
		private object lock_sched = new object();
		private object lock_active = new object();
		private object lock_updates = new object();
		private object lock_conn = new object();
		private object lock_docsnum = new object();
		private object lock_lastprn = new object();
		private object lock_nextprn = new object();
		private object lock_stopped = new object();
		private object lock_config = new object();
		private object lock_upd_chk = new object();
		private string path = string.Empty;
		private DateTime last_printed = DateTime.MinValue;
		private DateTime next_print = DateTime.MinValue;
		/// <summary>
		/// Text of the current run's print failure, reset at the start of each run and printed on
		/// the summary page.
		/// </summary>
		private string print_err = string.Empty;
		private Font printFont = new Font("Arial", 10f);

		/// <summary>
		/// Loads the config file from the entry executable's folder, so construction throws if that
		/// file is missing or malformed; the handlers are attached here, but neither timer runs
		/// until StartTimers.
		/// </summary>
		public AutoPrintMethods()
		{
			lock (locker)
			{
				path = Assembly.GetEntryAssembly().Location;
				path = Path.GetDirectoryName(path);
				config = new XmlDocument();
				config.Load(Path.Combine(path, "AutoPrintClient.exe.config"));
				t_config.Elapsed += new System.Timers.ElapsedEventHandler(t_config_Elapsed);
				t_print.Elapsed += new System.Timers.ElapsedEventHandler(t_print_Elapsed);
			}
		}

		public bool IsPrinting
		{
			get
			{
				lock (lock_isprint)
				{
					return is_printing;
				}
			}
		}

		public DataTable PrintSchedule
		{
			get
			{
				lock (lock_sched)
				{
					return schedule;
				}
			}
		}

		public bool IsActive
		{
			get
			{
				lock (lock_active)
				{
					return is_active;
				}
			}
		}

		public bool HaveUpdates
		{
			get
			{
				lock (lock_updates)
				{
					return have_update;
				}
			}
		}

		public bool IsConnected
		{
			get
			{
				lock (lock_conn)
				{
					return is_connected;
				}
			}
		}

		public int DocumentsPrinted
		{
			get
			{
				lock (lock_docsnum)
				{
					return docs_printed;
				}
			}
		}

		/// <summary>
		/// MinValue means nothing has been printed yet and is returned as an empty string rather
		/// than formatted.
		/// </summary>
		public string LastPrinted
		{
			get
			{
				lock (lock_lastprn)
				{
					if (last_printed != DateTime.MinValue)
					{
						return last_printed.ToString("ddd MMM d yyyy hh:mm tt");
					}
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Empty when SetAndStartPrintTimer found no next start time.
		/// </summary>
		public string NextPrintTime
		{
			get
			{
				lock (lock_nextprn)
				{
					if (next_print != DateTime.MinValue)
					{
						return next_print.ToString("ddd MMM d yyyy hh:mm tt");
					}
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Returning null gives the remoted object an unlimited lease, so remote references to it
		/// do not expire.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// The outcome depends on ErrorNumber. A value of 0 stores the schedule and marks the
		/// instance active and connected. A value above zero marks it inactive without logging, and
		/// one below zero is sent to LogEvent with the server's message. An empty table zeroes
		/// prn_sum_page and prn_interval so the old values do not carry over.
		/// </summary>
		public void GetConfiguration()
		{
			try
			{
				Response response = new AutoPrintWS().GetConfiguration(GetConfigurationValue("GUID"), GetConfigurationValue("PIN"), GetConfigurationValue("User"));
				if (response.ErrorNumber == 0)
				{
					lock (lock_sched)
					{
						schedule = response.ResponseData.Tables[0];
						if (schedule.Rows.Count > 0)
						{
							prn_sum_page = Convert.ToBoolean(schedule.Rows[0]["PrintSummary"]);
							prn_interval = Convert.ToInt32(schedule.Rows[0]["IntervalPrintMinutes"]);
						}
						else
						{
							prn_sum_page = false;
							prn_interval = 0;
						}
					}
				}
				else if (response.ErrorNumber > 0)
				{
					throw new InactiveInstanceException();
				}
				else
				{
					throw new Exception(response.ErrorMessage);
				}

				lock (lock_active)
				{
					is_active = true;
				}
				lock (lock_conn)
				{
					is_connected = true;
				}
			}
			catch (WebException ex)
			{
				lock (lock_conn)
				{
					is_connected = false;
				}
				LogLocal(ex);
			}
			catch (InactiveInstanceException)
			{
				lock (lock_active)
				{
					is_active = false;
				}
			}
			catch (Exception ex)
			{
				LogEvent("ClientConfigurationRetrieval", "Error", ex.Message, ex.ToString());
			}
		}

		/// <summary>
		/// The returned Response is ignored and only a WebException is handled; any other exception
		/// reaches the caller.
		/// </summary>
		public void SendEmail(string subject, string content)
		{
			try
			{
				new AutoPrintWS().SendEmail(GetConfigurationValue("GUID"), GetConfigurationValue("PIN"), GetConfigurationValue("User"), subject, content);
				lock (lock_conn)
				{
					is_connected = true;
				}
			}
			catch (WebException ex)
			{
				lock (lock_conn)
				{
					is_connected = false;
				}
				LogLocal(ex);
			}
		}

		/// <summary>
		/// On a WebException the event is not sent anywhere else; the exception itself is written
		/// to Debug.txt through LogLocal.
		/// </summary>
		public void LogEvent(string logtype, string logseverity, string shortmessage, string message)
		{
			try
			{
				new AutoPrintWS().LogEvent(GetConfigurationValue("GUID"), GetConfigurationValue("PIN"), GetConfigurationValue("User"), logtype, logseverity, shortmessage, message);
				lock (lock_conn)
				{
					is_connected = true;
				}
			}
			catch (WebException ex)
			{
				lock (lock_conn)
				{
					is_connected = false;
				}
				LogLocal(ex);
			}
		}

		/// <summary>
		/// A successful ping also reloads the configuration, queues an update check and restarts
		/// the timers through GetConfigurationAndUpdates.
		/// </summary>
		public void TestConnectivity()
		{
			try
			{
				new AutoPrintWS().TestConnectivity();
				lock (lock_conn)
				{
					is_connected = true;
				}
				GetConfigurationAndUpdates();
			}
			catch (WebException ex)
			{
				lock (lock_conn)
				{
					is_connected = false;
				}
				LogLocal(ex);
			}
		}

		/// <summary>
		/// The unused parameter lets the method serve as a WaitCallback for
		/// ThreadPool.QueueUserWorkItem. The check runs only while connected and not already
		/// checking, and it runs entirely inside lock_upd_chk.
		/// </summary>
		public void CheckForUpdates(object place_holder_param)
		{
			try
			{
				lock (lock_upd_chk)
				{
					if (IsConnected && !is_dwnlding)
					{
						is_dwnlding = true;
						try
						{
							string updater_version = GetConfigurationValue("UpdaterVersion");
							string client_version = GetConfigurationValue("ClientVersion");

							// Brings the stored UpdaterVersion and ClientVersion in line with the
							// executables on disk before they are reported.
							FileVersionInfo info = FileVersionInfo.GetVersionInfo(Path.Combine(path, "AutoPrintUpdater.exe"));
							if (updater_version != info.FileVersion)
							{
								updater_version = info.FileVersion;
								SetConfigurationValue("UpdaterVersion", updater_version);
							}

							info = FileVersionInfo.GetVersionInfo(Path.Combine(path, "AutoPrintClient.exe"));
							if (client_version != info.FileVersion)
							{
								client_version = info.FileVersion;
								SetConfigurationValue("ClientVersion", client_version);
							}

							if (File.Exists(Path.Combine(path, "AutoPrintClient.exe.update")))
							{
								info = FileVersionInfo.GetVersionInfo(Path.Combine(path, "AutoPrintClient.exe.update"));
								if (new Version(info.FileVersion).CompareTo(new Version(client_version)) > 0)
								{
									lock (lock_updates)
									{
										have_update = true;
									}
								}
								if (HaveUpdates)
								{
									client_version = info.FileVersion;
								}
							}

							// The reply is read as one row holding two booleans; the updater is
							// replaced first, then the client files are fetched.
							Response response = new AutoPrintWS().CheckForUpdates(GetConfigurationValue("GUID"), GetConfigurationValue("PIN"), GetConfigurationValue("User"), client_version, updater_version);
							lock (lock_conn)
							{
								is_connected = true;
							}
							if (response.ErrorNumber != 0)
							{
								return;
							}
							if ((bool)response.ResponseData.Tables[0].Rows[0]["UpdaterNeedsUpdating"])
							{
								DownloadUpdater();
							}
							if ((bool)response.ResponseData.Tables[0].Rows[0]["ClientNeedsUpdating"])
							{
								DownloadUpdate();
							}
						}
						finally
						{
							// Runs on the early return for a non-zero ErrorNumber and on
							// exceptions, so a failed check does not block later ones.
							is_dwnlding = false;
						}
					}
				}
			}
			catch (WebException ex)
			{
				lock (lock_conn)
				{
					is_connected = false;
				}
				LogLocal(ex);
			}
			catch (Exception ex)
			{
				LogEvent("ClientUpdateCheck", "Error", "Failed check for updates.", "Failed check for updates with error " + ex.ToString());
			}
		}

		/// <summary>
		/// Overwrites AutoPrintUpdater.exe in place and stores its new file version. An empty table
		/// or a null UpdaterUpdate leaves the file as it was.
		/// </summary>
		public void DownloadUpdater()
		{
			try
			{
				Response response = new AutoPrintWS().DownloadUpdaterUpdate(GetConfigurationValue("GUID"), GetConfigurationValue("PIN"), GetConfigurationValue("User"));
				lock (lock_conn)
				{
					is_connected = true;
				}
				if (response.ResponseData.Tables.Count > 0 && response.ResponseData.Tables[0].Rows.Count > 0 && !response.ResponseData.Tables[0].Rows[0].IsNull("UpdaterUpdate"))
				{
					lock (locker)
					{
						byte[] update = (byte[])response.ResponseData.Tables[0].Rows[0]["UpdaterUpdate"];
						using (FileStream fs = new FileStream(Path.Combine(path, "AutoPrintUpdater.exe"), FileMode.Create))
						{
							fs.Write(update, 0, update.Length);
						}
						FileVersionInfo info = FileVersionInfo.GetVersionInfo(Path.Combine(path, "AutoPrintUpdater.exe"));
						SetConfigurationValue("UpdaterVersion", info.FileVersion);
					}
				}
			}
			catch (WebException ex)
			{
				lock (lock_conn)
				{
					is_connected = false;
				}
				LogLocal(ex);
			}
			catch (Exception ex)
			{
				LogEvent("ClientUpdaterDownload", "Error", "Failed download of updater update.", "Failed download of updater update with error " + ex.ToString());
			}
		}

		/// <summary>
		/// Writes the client files beside the originals with an .update suffix instead of replacing
		/// them, so that UpdateClient can later hand them to AutoPrintUpdater.exe. Service,
		/// shared-library and rasterizer-library files are written only when ClientUpdate is
		/// present.
		/// </summary>
		public void DownloadUpdate()
		{
			try
			{
				Response response = new AutoPrintWS().DownloadUpdate(GetConfigurationValue("GUID"), GetConfigurationValue("PIN"), GetConfigurationValue("User"));
				lock (lock_conn)
				{
					is_connected = true;
				}
				if (response.ErrorNumber != 0)
				{
					return;
				}
				lock (locker)
				{
					DataRow row = response.ResponseData.Tables[0].Rows[0];
					if (!row.IsNull("ClientUpdate"))
					{
						byte[] data = (byte[])row["ClientUpdate"];
						using (FileStream fs = new FileStream(Path.Combine(path, "AutoPrintClient.exe.update"), FileMode.Create))
						{
							fs.Write(data, 0, data.Length);
						}
						if (!row.IsNull("ServiceUpdate"))
						{
							data = (byte[])row["ServiceUpdate"];
							using (FileStream fs = new FileStream(Path.Combine(path, "AutoPrintService.exe.update"), FileMode.Create))
							{
								fs.Write(data, 0, data.Length);
							}
						}
						if (!row.IsNull("SharedLibUpdate"))
						{
							data = (byte[])row["SharedLibUpdate"];
							using (FileStream fs = new FileStream(Path.Combine(path, "AutoPrintLib.dll.update"), FileMode.Create))
							{
								fs.Write(data, 0, data.Length);
							}
						}
						if (!row.IsNull("Library1Update"))
						{
							data = (byte[])row["Library1Update"];
							using (FileStream fs = new FileStream(Path.Combine(path, "TallComponents.Imaging.dll.update"), FileMode.Create))
							{
								fs.Write(data, 0, data.Length);
							}
						}
						if (!row.IsNull("Library2Update"))
						{
							data = (byte[])row["Library2Update"];
							using (FileStream fs = new FileStream(Path.Combine(path, "TallComponents.PDF.Rasterizer.dll.update"), FileMode.Create))
							{
								fs.Write(data, 0, data.Length);
							}
						}
					}
					// have_update is raised whenever the call returned ErrorNumber 0, whether or
					// not ClientUpdate held any bytes.
					lock (lock_updates)
					{
						have_update = true;
					}
				}
			}
			catch (WebException ex)
			{
				lock (lock_conn)
				{
					is_connected = false;
				}
				LogLocal(ex);
			}
			catch (Exception ex)
			{
				LogEvent("ClientUpdateDownload", "Error", "Failed download of update.", "Failed download of update with error " + ex.ToString());
			}
		}

		/// <summary>
		/// The returned Response is ignored; only a WebException is handled here.
		/// </summary>
		public void MarkDocumentPrinted(string Criteria, string doc_info)
		{
			try
			{
				new AutoPrintWS().MarkDocumentPrinted(GetConfigurationValue("GUID"), GetConfigurationValue("PIN"), GetConfigurationValue("User"), Criteria, doc_info);
				lock (lock_conn)
				{
					is_connected = true;
				}
			}
			catch (WebException ex)
			{
				lock (lock_conn)
				{
					is_connected = false;
				}
				LogLocal(ex);
			}
		}

		/// <summary>
		/// Holds locker for the whole activation. A WebException is logged and rethrown, and a
		/// non-zero ErrorNumber throws with the server's message, so the caller sees both kinds of
		/// failure. The returned string joins progress text without separators.
		/// </summary>
		public string Activate(string user, string password, string pin)
		{
			string result = string.Empty;
			result += "Begining activation";
			lock (locker)
			{
				Response response = new Response();
				try
				{
					string instance_guid = GetConfigurationValue("GUID");
					result = result + "instance_guid:" + instance_guid;
					response = new AutoPrintWS().Setup(user, password, pin);
					result = result + "Activation Result: " + response.ErrorMessage;
					lock (lock_conn)
					{
						is_connected = true;
					}
					if (response.ErrorNumber != 0)
					{
						throw new Exception(response.ErrorMessage);
					}
					lock (lock_active)
					{
						is_active = true;
					}
				}
				catch (WebException ex)
				{
					lock (lock_conn)
					{
						is_connected = false;
					}
					LogLocal(ex);
					throw;
				}

				// GUID, PIN and User are stored only after the server accepts the credentials; if
				// storing fails, the instance is marked inactive again, and Print then refuses to
				// run.
				try
				{
					SetConfigurationValue("GUID", Convert.ToString(response.ResponseData.Tables[0].Rows[0]["InstanceGUID"]));
					SetConfigurationValue("PIN", pin);
					SetConfigurationValue("User", user);
				}
				catch (Exception ex)
				{
					lock (lock_active)
					{
						is_active = false;
					}
					throw new Exception("Could not set configuration information for authentication.  Please call support and ask them to reset the instance and retry activation.  Error: " + ex.ToString(), ex);
				}

				// StopTimers comes before StartTimers because StartTimers does nothing unless the
				// timers are stopped; this re-arms them with the freshly loaded schedule.
				GetConfiguration();
				StopTimers();
				StartTimers();
			}
			return result;
		}

		/// <summary>
		/// mPrint calls this at the start of every print run. An ErrorNumber above zero marks the
		/// instance inactive and throws InactiveInstanceException; a negative one throws a plain
		/// Exception. Only a WebException is swallowed.
		/// </summary>
		public void ClearOldDocuments()
		{
			lock (locker)
			{
				try
				{
					Response response = new AutoPrintWS().ClearOldDocuments(GetConfigurationValue("GUID"), GetConfigurationValue("PIN"), GetConfigurationValue("User"));
					lock (lock_conn)
					{
						is_connected = true;
					}
					if (response.ErrorNumber != 0)
					{
						if (response.ErrorNumber > 0)
						{
							lock (lock_active)
							{
								is_active = false;
							}
							throw new InactiveInstanceException();
						}
						throw new Exception(response.ErrorMessage);
					}
				}
				catch (WebException ex)
				{
					lock (lock_conn)
					{
						is_connected = false;
					}
					LogLocal(ex);
				}
			}
		}

		/// <summary>
		/// Blanks GUID and PIN; User is left as it was.
		/// </summary>
		public void ResetCredentials()
		{
			SetConfigurationValue("GUID", string.Empty);
			SetConfigurationValue("PIN", string.Empty);
		}

		/// <summary>
		/// Updates the first appSettings add element whose key matches, or else appends a new add
		/// element, and saves the file after every call.
		/// </summary>
		public void SetConfigurationValue(string key, string key_value)
		{
			lock (lock_config)
			{
				foreach (XmlNode node in config.SelectNodes("configuration/appSettings/add"))
				{
					if (node.Attributes["key"].Value == key)
					{
						node.Attributes["value"].Value = key_value;
						config.Save(Path.Combine(path, "AutoPrintClient.exe.config"));
						return;
					}
				}

				XmlNode newNode = config.CreateNode(XmlNodeType.Element, "add", string.Empty);
				newNode.Attributes.Append(config.CreateAttribute("key"));
				newNode.Attributes.Append(config.CreateAttribute("value"));
				newNode.Attributes["key"].Value = key;
				newNode.Attributes["value"].Value = key_value;
				config.SelectSingleNode("configuration/appSettings").AppendChild(newNode);
				config.Save(Path.Combine(path, "AutoPrintClient.exe.config"));
			}
		}

		/// <summary>
		/// Scans appSettings in order. A missing key, or any exception such as an element without a
		/// key attribute, yields an empty string, so callers cannot tell a missing value from a
		/// blank one.
		/// </summary>
		public string GetConfigurationValue(string key)
		{
			lock (lock_config)
			{
				try
				{
					foreach (XmlNode node in config.SelectNodes("configuration/appSettings/add"))
					{
						if (node.Attributes["key"].Value == key)
						{
							return node.Attributes["value"].Value;
						}
					}
					return string.Empty;
				}
				catch
				{
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the milliseconds until the next scheduled print, or 0 when there is no schedule
		/// or any exception occurs while reading rows; a 0 leaves the print timer unarmed. A fixed
		/// prn_interval takes priority over the StartTime rows: 15 minutes gives 900000. Rows with
		/// DayGroupID 0 apply every day; otherwise the branches below choose groups 1, 2 and 3 by
		/// weekday.
		/// </summary>
		public double GetIntervalToNextStartTime()
		{
			lock (lock_sched)
			{
				if (schedule == null || schedule.Rows.Count == 0)
				{
					return 0d;
				}
				try
				{
					if (prn_interval > 0)
					{
						return prn_interval * 60000;
					}

					// A start time counts for today only if it is more than two minutes ahead; at
					// 12:59 a 13:00 start is skipped and the next slot is used.
					DateTime now = DateTime.Now;
					DateTime start = DateTime.MinValue;
					DataRow[] daily = schedule.Select("DayGroupID = 0", "StartTime ASC");

					if (daily.Length == 0)
					{
						// On Sunday only group 3 rows count for later today; otherwise the first
						// table row sets the offset: group 1 is tomorrow, group 2 is six days on,
						// and anything else is a week on.
						if (now.DayOfWeek == DayOfWeek.Sunday)
						{
							foreach (DataRow row in schedule.Rows)
							{
								start = DateTime.Parse((string)row["StartTime"]);
								if ((int)row["DayGroupID"] == 3 && start.TimeOfDay > now.TimeOfDay.Add(TimeSpan.FromMinutes(2d)))
								{
									return start.TimeOfDay.TotalMilliseconds - now.TimeOfDay.TotalMilliseconds;
								}
							}

							start = DateTime.Parse((string)schedule.Rows[0]["StartTime"]);
							if ((int)schedule.Rows[0]["DayGroupID"] == 1)
							{
								return now.Date.Add(start.TimeOfDay).AddDays(1d).Subtract(now).TotalMilliseconds;
							}
							if ((int)schedule.Rows[0]["DayGroupID"] == 2)
							{
								return now.Date.Add(start.TimeOfDay).AddDays(6d).Subtract(now).TotalMilliseconds;
							}
							return now.Date.Add(start.TimeOfDay).AddDays(7d).Subtract(now).TotalMilliseconds;
						}

						// On Saturday the loop returns at the first row that passes either test,
						// so table order matters: a later group 2 time means today, and a group 3
						// row means tomorrow at that row's time.
						if (now.DayOfWeek == DayOfWeek.Saturday)
						{
							foreach (DataRow row in schedule.Rows)
							{
								start = DateTime.Parse((string)row["StartTime"]);
								if ((int)row["DayGroupID"] == 2 && start.TimeOfDay > now.TimeOfDay.Add(TimeSpan.FromMinutes(2d)))
								{
									return start.TimeOfDay.TotalMilliseconds - now.TimeOfDay.TotalMilliseconds;
								}
								if ((int)row["DayGroupID"] == 3)
								{
									return now.Date.Add(start.TimeOfDay).AddDays(1d).Subtract(now).TotalMilliseconds;
								}
							}

							start = DateTime.Parse((string)schedule.Rows[0]["StartTime"]);
							if ((int)schedule.Rows[0]["DayGroupID"] == 1)
							{
								return now.Date.Add(start.TimeOfDay).AddDays(2d).Subtract(now).TotalMilliseconds;
							}
							return now.Date.Add(start.TimeOfDay).AddDays(7d).Subtract(now).TotalMilliseconds;
						}

						// On Friday rows are taken in table order, and the first match decides: a
						// later group 1 time means today, a group 2 row means tomorrow, and a
						// group 3 row means in two days. If none matches, the first row's time
						// three days on is used.
						if (now.DayOfWeek == DayOfWeek.Friday)
						{
							foreach (DataRow row in schedule.Rows)
							{
								start = DateTime.Parse((string)row["StartTime"]);
								if ((int)row["DayGroupID"] == 1 && start.TimeOfDay > now.TimeOfDay.Add(TimeSpan.FromMinutes(2d)))
								{
									return start.TimeOfDay.TotalMilliseconds - now.TimeOfDay.TotalMilliseconds;
								}
								if ((int)row["DayGroupID"] == 2)
								{
									return now.Date.Add(start.TimeOfDay).AddDays(1d).Subtract(now).TotalMilliseconds;
								}
								if ((int)row["DayGroupID"] == 3)
								{
									return now.Date.Add(start.TimeOfDay).AddDays(2d).Subtract(now).TotalMilliseconds;
								}
							}

							start = DateTime.Parse((string)schedule.Rows[0]["StartTime"]);
							return now.Date.Add(start.TimeOfDay).AddDays(3d).Subtract(now).TotalMilliseconds;
						}

						// Only Monday to Thursday reach this point, and only group 1 rows are
						// considered for later today.
						foreach (DataRow row in schedule.Rows)
						{
							start = DateTime.Parse((string)row["StartTime"]);
							if ((int)row["DayGroupID"] == 1 && start.TimeOfDay > now.TimeOfDay.Add(TimeSpan.FromMinutes(2d)))
							{
								return start.TimeOfDay.TotalMilliseconds - now.TimeOfDay.TotalMilliseconds;
							}
						}

						start = DateTime.Parse((string)schedule.Rows[0]["StartTime"]);
						if ((int)schedule.Rows[0]["DayGroupID"] == 1)
						{
							return now.Date.Add(start.TimeOfDay).AddDays(1d).Subtract(now).TotalMilliseconds;
						}

						// When the first row is not group 1, days counts forward to Saturday, plus
						// one for group 3. For example, Tuesday with a group 3 first row gives 4 +
						// 1 = 5 days. The default of 2 equals Thursday's value.
						int days = 2;
						switch (now.DayOfWeek)
						{
							case DayOfWeek.Monday:
								days = 5;
								break;
							case DayOfWeek.Tuesday:
								days = 4;
								break;
							case DayOfWeek.Wednesday:
								days = 3;
								break;
							case DayOfWeek.Thursday:
								days = 2;
								break;
						}
						if ((int)schedule.Rows[0]["DayGroupID"] == 3)
						{
							days++;
						}
						return now.Date.Add(start.TimeOfDay).AddDays(days).Subtract(now).TotalMilliseconds;
					}

					// Daily rows come sorted by the StartTime column, so the first one ahead is
					// the next slot. At 08:00 with rows 07:00 and 12:00 this returns 4 hours, or
					// 14400000 ms. With none left today, the first row's time tomorrow is used.
					foreach (DataRow row in daily)
					{
						start = DateTime.Parse((string)row["StartTime"]);
						if (start.TimeOfDay > now.TimeOfDay.Add(TimeSpan.FromMinutes(2d)))
						{
							return start.TimeOfDay.TotalMilliseconds - now.TimeOfDay.TotalMilliseconds;
						}
					}

					start = DateTime.Parse((string)daily[0]["StartTime"]);
					return now.Date.Add(start.TimeOfDay).AddDays(1d).Subtract(now).TotalMilliseconds;
				}
				catch
				{
					return 0d;
				}
			}
		}

		/// <summary>
		/// Returns true when a run was queued or one is already in progress. Returns false when
		/// queueing fails or an unexpected error occurs. It rethrows InactiveInstanceException so
		/// that t_print_Elapsed can stop the timers. on_demand is passed to mPrint and decides
		/// whether the finished run re-arms t_print.
		/// </summary>
		public bool Print(bool on_demand)
		{
			try
			{
				if (!IsActive)
				{
					lock (lock_isprint)
					{
						is_printing = false;
					}
					throw new InactiveInstanceException();
				}

				lock (locker)
				{
					// A scheduled tick that finds a run in progress only re-arms the timer for the
					// next slot instead of starting a second run.
					if (IsPrinting)
					{
						if (!on_demand && !get_stopped())
						{
							SetAndStartPrintTimer();
						}
						return true;
					}
				}

				// This stamp is the Print Started time shown in the summary event and on the
				// summary page.
				lock (lock_lastprn)
				{
					last_printed = DateTime.Now;
				}

				// If the pool refuses the item, the timers are recycled so that scheduling resumes
				// from the next start time.
				if (!ThreadPool.QueueUserWorkItem(new WaitCallback(mPrint), on_demand))
				{
					lock (lock_isprint)
					{
						is_printing = false;
					}
					LogEvent("ClientPrint", "Error", "An error occurred while Queueing the print command to execute.", "An error occurred while Queueing the print command to execute.");
					StopTimers();
					StartTimers();
					return false;
				}
			}
			catch (InactiveInstanceException)
			{
				throw;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs on a pool thread and holds locker for the whole run, so other operations that need
		/// locker wait until printing ends. With no PRINTER setting nothing prints, but the finally
		/// block still clears is_printing and, for scheduled runs, re-arms t_print.
		/// </summary>
		private void mPrint(object on_demand)
		{
			lock (locker)
			{
				try
				{
					try
					{
						lock (lock_isprint)
						{
							is_printing = true;
						}

						string printer = GetConfigurationValue("PRINTER");
						if (printer != string.Empty)
						{
							string guid = GetConfigurationValue("GUID");
							string pin = GetConfigurationValue("PIN");
							string user = GetConfigurationValue("User");
							// These defaults apply when PrintTimeout or COPIES is missing or not
							// numeric: each document gets 60000 ms to finish, and one copy is
							// printed.
							long timeout = 60000L;
							short copies = 1;
							try
							{
								timeout = Convert.ToInt64(GetConfigurationValue("PrintTimeout"));
							}
							catch
							{
							}
							try
							{
								copies = Convert.ToInt16(GetConfigurationValue("COPIES"));
							}
							catch
							{
							}

							PrintDocument printDoc = new PrintDocument();
							printDoc.EndPrint += new PrintEventHandler(printDocument_EndPrint);
							printDoc.PrintPage += new PrintPageEventHandler(printPage);
							HighPerfTimer timer = null;
							try
							{
								print_err = string.Empty;
								timer = new HighPerfTimer();
								printDoc.PrinterSettings.PrinterName = printer;
								printDoc.PrinterSettings.Copies = copies;
								// Margins are first zeroed so the full printable area is read,
								// then set to the non-printable border; OriginAtMargins then puts
								// the drawing origin at the printable corner. In hundredths of an
								// inch, an 850 by 1100 page with a printable area from 25 to 825
								// across and 25 to 1075 down gets margins of 25 on every side.
								printDoc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
								RectangleF area = PrintableArea(printDoc.DefaultPageSettings);
								PaperSize paper = printDoc.DefaultPageSettings.PaperSize;
								int top = (int)Math.Ceiling(area.Top);
								int left = (int)Math.Ceiling(area.Left);
								int bottom = (int)Math.Ceiling((double)paper.Height - (double)area.Bottom);
								int right = (int)Math.Ceiling((double)paper.Width - (double)area.Right);
								printDoc.DefaultPageSettings.Margins = new Margins(left, right, top, bottom);
								printDoc.OriginAtMargins = true;

								AutoPrintWS ws = new AutoPrintWS();
								// The web service timeout is the larger of PrintTimeout and 600000
								// ms; a value too large for Int32 falls back to 600000.
								int minTimeout = 600000;
								try
								{
									ws.Timeout = timeout > minTimeout ? Convert.ToInt32(timeout) : minTimeout;
								}
								catch
								{
									ws.Timeout = minTimeout;
								}

								// When ErrorNumber is above zero this throws
								// InactiveInstanceException, which the handler below logs as a
								// warning.
								ClearOldDocuments();
								lock (lock_docsnum)
								{
									docs_printed = 0;
								}

								bool keep_going = true;
								Response response = ws.GetDocument(guid, pin, user);
								// Documents arrive in batches, and each batch is printed row by
								// row before the next is requested. This continues until the
								// service returns an error or an empty table, a mark fails with a
								// negative ErrorNumber, or StopTimers is called.
								while (response.ErrorNumber == 0 && response.ResponseData.Tables[0].Rows.Count > 0 && keep_going && !get_stopped())
								{
									for (int i = 0; i < response.ResponseData.Tables[0].Rows.Count; i++)
									{
										lock (lock_printed)
										{
											printed = false;
										}

										byte[] content = (byte[])response.ResponseData.Tables[0].Rows[i]["ImageContent"];
										// For UTF-8, GetMaxByteCount of a length is always larger
										// than that length, so every PDF is copied into a longer
										// zero-filled buffer before the rasterizer reads it.
										int maxCount = Encoding.GetEncoding("utf-8").GetMaxByteCount(content.Length);
										if (content.Length < maxCount)
										{
											byte[] padded = new byte[maxCount];
											content.CopyTo(padded, 0);
											content = padded;
										}

										using (MemoryStream stream = new MemoryStream(content))
										{
											page_index = 0;
											document = new TallComponents.PDF.Rasterizer.Document(stream);
											printDoc.DocumentName = "Documents " + (docs_printed + 1).ToString();
											printDoc.Print();
											// printed was cleared before Print, and the EndPrint
											// handler sets it; the loop polls it every 200 ms
											// while comparing timer.ElapsedMS with timeout.
											timer.Start();
											while (!get_printed() && timer.ElapsedMS < timeout)
											{
												Thread.Sleep(200);
											}
											timer.Stop();

											if (get_printed())
											{
												lock (lock_docsnum)
												{
													docs_printed++;
												}
												string criteria = response.ResponseData.Tables[0].Rows[i]["Criteria"].ToString();
												// A document is marked only after EndPrint has
												// fired. Criteria from the same row identifies it to
												// the service, and the note records the printer name
												// and the padded stream length.
												Response marked = ws.MarkDocumentPrinted(guid, pin, user, criteria, "Printed to printer: " + printer + ".  Document size: " + stream.Length.ToString() + " bytes.");
												if (marked.ErrorNumber < 0)
												{
													keep_going = false;
													break;
												}
											}
											else
											{
												keep_going = false;
												// One unfinished document ends the whole run; the
												// catch below stores the message in print_err, logs
												// it remotely and to Debug.txt, and sends the alert
												// email.
												throw new Exception("Document failed to print in the time allotted.");
											}
										}
									}
									response = ws.GetDocument(guid, pin, user);
								}
							}
							catch (InactiveInstanceException)
							{
								LogEvent("ClientPrint", "Warning", "Instance is inactive.", "The Instance has been marked as inactive and will need to be activated.");
								LogLocal(new Exception("ClientPrint Warning Instance is inactive. The Instance has been marked as inactive and will need to be activated."));
								if (timer != null)
								{
									timer.Stop();
								}
							}
							catch (Exception ex)
							{
								print_err = "An error occurred while printing a document.  " + ex.ToString();
								LogEvent("ClientPrint", "Error", "An error occurred while printing a document.", ex.ToString());
								LogLocal(ex);
								SendEmail("AutoPrint – Application has encountered a problem printing patient results at", "The following AutoPrint Application has encountered a problem downloading and/or printing patient results. You may not have received all patient results available.  Use Print Queue to verify all available results have been received.");
								if (timer != null)
								{
									timer.Stop();
								}
							}

							printDoc.PrintPage -= new PrintPageEventHandler(printPage);
							printDoc.EndPrint -= new PrintEventHandler(printDocument_EndPrint);

							// The summary prints after every run for an active instance with
							// PrintSummary set, including runs that stopped on an error. Its text
							// is also sent as an Information event, and its own failures are
							// swallowed.
							if (IsActive && prn_sum_page)
							{
								printDoc = new PrintDocument();
								printDoc.PrinterSettings.PrinterName = printer;
								printDoc.PrinterSettings.Copies = 1;
								printDoc.EndPrint += new PrintEventHandler(printDocument_EndPrint);
								printDoc.PrintPage += new PrintPageEventHandler(printSummaryPage);
								try
								{
									lock (lock_docsnum)
									{
										string summary = string.Format("Print Summary:\r\nPrint Started: {0}\r\nDocuments Printed: {1}\r\nErrors Encountered: {2}", LastPrinted, docs_printed.ToString(), print_err);
										LogEvent("ClientPrint", "Information", summary, summary);
									}
									lock (lock_printed)
									{
										printed = false;
									}
									printDoc.DocumentName = "Print Summary";
									printDoc.Print();
									timer.Start();
									while (!get_printed() && timer.ElapsedMS < timeout)
									{
										Thread.Sleep(1000);
									}
									timer.Stop();
									if (!get_printed())
									{
										throw new Exception("Print Summary failed to print in the time allotted.");
									}
								}
								catch (Exception)
								{
									if (timer != null)
									{
										timer.Stop();
									}
								}
								printDoc.EndPrint -= new PrintEventHandler(printDocument_EndPrint);
								printDoc.PrintPage -= new PrintPageEventHandler(printSummaryPage);
							}
						}
					}
					catch (Exception ex)
					{
						LogEvent("ClientPrint", "Error", "An error occurred while printing a document.", ex.ToString());
						LogLocal(new Exception("ClientPrint Error An error occurred while printing a document. " + ex.ToString()));
						SendEmail("AutoPrint – Application has encountered a problem printing patient results at", "The following AutoPrint Application has encountered a problem downloading and/or printing patient results. You may not have received all patient results available.  Use Print Queue to verify all available results have been received.");
					}
				}
				finally
				{
					// is_printing is cleared on every exit path; only scheduled runs, while the
					// timers are not stopped, schedule the next one.
					lock (lock_isprint)
					{
						is_printing = false;
					}
					if (!(bool)on_demand && !get_stopped())
					{
						SetAndStartPrintTimer();
					}
				}
			}
		}

		/// <summary>
		/// stopped is set before the timers halt, so a running print loop or timer callback sees it
		/// and ends early.
		/// </summary>
		public void StopTimers()
		{
			if (!get_stopped())
			{
				lock (lock_stopped)
				{
					stopped = true;
				}
				lock (locker)
				{
					t_config.Stop();
					t_print.Stop();
				}
			}
		}

		/// <summary>
		/// Does nothing unless stopped. It fetches configuration if none is loaded, then arms the
		/// timers only if the service is reachable; otherwise the instance stays stopped until
		/// StartTimers is called again.
		/// </summary>
		public void StartTimers()
		{
			if (get_stopped())
			{
				lock (locker)
				{
					lock (lock_sched)
					{
						if (schedule == null)
						{
							GetConfiguration();
						}
					}
					if (IsConnected)
					{
						t_config.AutoReset = false;
						string interval = GetConfigurationValue("ConfigurationUpdateInterval");
						// ConfigurationUpdateInterval is in milliseconds, and without it the
						// refresh runs hourly (3600000); a non-numeric value throws out of
						// StartTimers.
						t_config.Interval = interval == string.Empty ? 3600000 : Convert.ToInt32(interval);
						t_config.Start();
						t_print.AutoReset = false;
						SetAndStartPrintTimer();
						lock (lock_stopped)
						{
							stopped = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Stops the timers and launches AutoPrintUpdater.exe, hidden, from the entry executable's
		/// folder. On success the timers stay stopped. If the launch throws, the process is killed
		/// if it exists and the timers are restarted.
		/// </summary>
		public void UpdateClient()
		{
			lock (locker)
			{
				SendEmail("AutoPrint – Software update initiated at", "The following AutoPrint Application has initiated the AutoPrint software update process:");
				ProcessStartInfo startInfo = new ProcessStartInfo();
				Process process = new Process();
				StopTimers();
				try
				{
					startInfo.WindowStyle = ProcessWindowStyle.Hidden;
					startInfo.WorkingDirectory = Assembly.GetEntryAssembly().Location;
					startInfo.WorkingDirectory = Path.GetDirectoryName(startInfo.WorkingDirectory);
					startInfo.FileName = "AutoPrintUpdater.exe";
					process.StartInfo = startInfo;
					process.Start();
				}
				catch
				{
					try
					{
						process.Kill();
						process.Close();
					}
					catch
					{
					}
					StartTimers();
				}
			}
		}

		/// <summary>
		/// Appends a timestamped message and the full exception text to Debug.txt beside the
		/// executable; any failure here is swallowed, so logging never throws.
		/// </summary>
		public void LogLocal(Exception ex)
		{
			try
			{
				lock (locker)
				{
					using (FileStream fs = File.Open(Path.Combine(path, "Debug.txt"), FileMode.Append, FileAccess.Write, FileShare.Write))
					{
						using (StreamWriter sw = new StreamWriter(fs))
						{
							sw.WriteLine(DateTime.Now.ToString() + "  " + ex.Message);
							sw.WriteLine(ex.ToString());
							sw.WriteLine();
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Arms t_print for the interval from GetIntervalToNextStartTime, or clears NextPrintTime
		/// when that interval is 0.
		/// </summary>
		public void SetAndStartPrintTimer()
		{
			lock (locker)
			{
				double interval = GetIntervalToNextStartTime();
				if (interval != 0d)
				{
					lock (lock_nextprn)
					{
						next_print = DateTime.Now.AddMilliseconds(interval);
						lock (lock_sched)
						{
							// Without a fixed interval, the displayed time is rounded up to the
							// next ten minutes, so 09:03 shows as 09:10; t_print still uses the
							// unrounded interval.
							if (prn_interval == 0 && next_print.Minute % 10 > 0)
							{
								next_print = next_print.AddMinutes(10 - next_print.Minute % 10);
							}
						}
					}
					t_print.Interval = interval;
					t_print.Start();
				}
				else
				{
					lock (lock_nextprn)
					{
						next_print = DateTime.MinValue;
					}
				}
			}
		}

		/// <summary>
		/// t_config and TestConnectivity call this. It stops the timers, reloads configuration,
		/// queues CheckForUpdates on the pool and restarts the timers, which also re-arms the
		/// one-shot t_config.
		/// </summary>
		private void GetConfigurationAndUpdates()
		{
			lock (locker)
			{
				if (!get_stopped())
				{
					StopTimers();
				}
				try
				{
					GetConfiguration();
					ThreadPool.QueueUserWorkItem(new WaitCallback(CheckForUpdates));
				}
				catch (Exception ex)
				{
					LogEvent("ClientConfigurationRetrieval", "Error", "An error occurred while retrieving configuration information.", ex.ToString());
				}
				StartTimers();
			}
		}

		private bool get_printed()
		{
			lock (lock_printed)
			{
				return printed;
			}
		}

		private bool get_stopped()
		{
			lock (lock_stopped)
			{
				return stopped;
			}
		}

		private void t_config_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			GetConfigurationAndUpdates();
		}

		/// <summary>
		/// An inactive instance stops both timers; any other error is logged and the next print is
		/// scheduled, so one failure does not end scheduled printing.
		/// </summary>
		private void t_print_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (!get_stopped())
			{
				lock (locker)
				{
					try
					{
						Print(false);
					}
					catch (InactiveInstanceException)
					{
						StopTimers();
					}
					catch (Exception ex)
					{
						LogEvent("ClientPrint", "Error", "An error occurred while attempting to print.", ex.ToString());
						SetAndStartPrintTimer();
					}
				}
			}
		}

		/// <summary>
		/// Draws one PDF page per PrintPage event and keeps HasMorePages true until page_index
		/// passes the last page.
		/// </summary>
		private void printPage(object sender, PrintPageEventArgs e)
		{
			e.Graphics.PageUnit = GraphicsUnit.Point;
			TallComponents.PDF.Rasterizer.Page page = document.Pages[page_index++];
			RectangleF area = PrintableArea(e.PageSettings);
			TallComponents.PDF.Rasterizer.Rectangle mediaBox = page.MediaBox;
			if (mediaBox != null && mediaBox.Height != 0d && mediaBox.Width != 0d)
			{
				// The printable area is in hundredths of an inch while drawing is in points, hence
				// × 72/100. PageScale can only shrink: a 576 by 756 pt area and a 612 by 792 pt
				// page give scales 0.941 and 0.955, and the smaller, 0.941, is applied.
				double width = area.Width * 72d / 100d;
				double height = area.Height * 72d / 100d;
				float scaleX = (float)(width / mediaBox.Width);
				float scaleY = (float)(height / mediaBox.Height);
				if (e.Graphics.PageScale > scaleX)
				{
					e.Graphics.PageScale = scaleX;
				}
				if (e.Graphics.PageScale > scaleY)
				{
					e.Graphics.PageScale = scaleY;
				}
			}
			page.Draw(e.Graphics);
			e.HasMorePages = page_index < document.Pages.Count;
		}

		// Mono leaves PrintableArea empty: there the whole paper is printable.
		private static RectangleF PrintableArea(PageSettings settings)
		{
			RectangleF area = settings.PrintableArea;
			if (area.IsEmpty)
			{
				area = new RectangleF(0f, 0f, settings.PaperSize.Width, settings.PaperSize.Height);
			}
			return area;
		}

		/// <summary>
		/// Signals mPrint's wait loops for both document jobs and the summary job.
		/// </summary>
		private void printDocument_EndPrint(object sender, PrintEventArgs e)
		{
			lock (lock_printed)
			{
				printed = true;
			}
		}

		/// <summary>
		/// Draws four fixed lines, then the error text line by line from the fifth line until the
		/// margin area is full. The rest is dropped because HasMorePages is always false. print_err
		/// passes through the ASCII encoder first, and drawing errors are swallowed.
		/// </summary>
		private void printSummaryPage(object sender, PrintPageEventArgs e)
		{
			try
			{
				float lineHeight = printFont.GetHeight(e.Graphics);
				float leftMargin = e.MarginBounds.Left;
				float topMargin = e.MarginBounds.Top;
				float linesPerPage = e.MarginBounds.Height / lineHeight;
				string line = null;

				e.Graphics.DrawString("Print Summary:", printFont, Brushes.Black, leftMargin, topMargin, new StringFormat());
				e.Graphics.DrawString("Print Started: " + LastPrinted, printFont, Brushes.Black, leftMargin, topMargin + lineHeight, new StringFormat());
				lock (lock_docsnum)
				{
					e.Graphics.DrawString(string.Format("Documents Printed: {0}", docs_printed), printFont, Brushes.Black, leftMargin, topMargin + 2f * lineHeight, new StringFormat());
				}
				e.Graphics.DrawString("Errors Encountered:", printFont, Brushes.Black, leftMargin, topMargin + 3f * lineHeight, new StringFormat());

				if (print_err != string.Empty)
				{
					int count = 4;
					using (MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes(print_err)))
					{
						using (StreamReader reader = new StreamReader(stream))
						{
							while (count < linesPerPage && (line = reader.ReadLine()) != null)
							{
								float yPos = topMargin + count * lineHeight;
								e.Graphics.DrawString(line, printFont, Brushes.Black, leftMargin, yPos, new StringFormat());
								count++;
							}
						}
					}
				}
			}
			catch
			{
			}
			e.HasMorePages = false;
		}

		/// <summary>
		/// Hashes the ASCII bytes of the string and Base64-encodes the 20-byte digest as 28
		/// characters.
		/// </summary>
		public static string Sha1It(string pass)
		{
			SHA1 sha = SHA1.Create();
			return Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(pass)));
		}

		/// <summary>
		/// Same scheme with a 16-byte digest, giving 24 Base64 characters.
		/// </summary>
		public static string MD5It(string pass)
		{
			MD5 md5 = MD5.Create();
			return Convert.ToBase64String(md5.ComputeHash(Encoding.ASCII.GetBytes(pass)));
		}
	}
}
