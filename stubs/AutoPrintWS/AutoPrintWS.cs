// Stand-in for the provider's AutoPrintWS web service (SOAP, http://provider.zennerel.com/AutoPrintWS),
// which can't be had: the eleven operations that AutoPrintLib calls, answered from a data folder
// (README: "The AutoPrintWS stand-in"). Setup is a sign-in stand-in: only the accounts listed pass.
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Web.Services;

namespace AutoPrintWSStandIn
{
	public class Response
	{
		public int ErrorNumber;
		public string ErrorMessage;
		public DataSet ResponseData;
	}

	[WebService(Namespace = "http://provider.zennerel.com/AutoPrintWS")]
	public class AutoPrintWS : WebService
	{
		public static string DataFolder;
		private static readonly object locker = new object();
		private static readonly TimeSpan Retention = TimeSpan.FromDays(30);

		[WebMethod]
		public Response Setup(string user, string password, string pin)
		{
			lock (locker)
			{
				foreach (string[] account in Lines("accounts.txt"))
				{
					if (account.Length == 3 && account[0] == user && account[1] == password && account[2] == pin)
					{
						string guid = Guid.NewGuid().ToString();
						Append("instances.txt", guid + " " + user + " " + pin);
						DataTable table = new DataTable("Instance");
						table.Columns.Add("InstanceGUID", typeof(string));
						table.Rows.Add(guid);
						return Answer(table);
					}
				}
			}
			return Refused("The user, password or PIN is not valid.");
		}

		[WebMethod]
		public Response GetConfiguration(string guid, string pin, string user)
		{
			if (!Known(guid, pin, user))
			{
				return Refused("Unknown instance.");
			}
			DataTable table = new DataTable("Schedule");
			table.Columns.Add("StartTime", typeof(string));
			table.Columns.Add("DayGroupID", typeof(int));
			table.Columns.Add("PrintSummary", typeof(bool));
			table.Columns.Add("IntervalPrintMinutes", typeof(int));
			foreach (string[] line in Lines("schedule.txt"))
			{
				table.Rows.Add(line[0], int.Parse(line[1]), bool.Parse(line[2]), int.Parse(line[3]));
			}
			table.DefaultView.Sort = "DayGroupID, StartTime";
			return Answer(table.DefaultView.ToTable());
		}

		[WebMethod]
		public Response GetDocument(string guid, string pin, string user)
		{
			if (!Known(guid, pin, user))
			{
				return Refused("Unknown instance.");
			}
			DataTable table = new DataTable("Documents");
			table.Columns.Add("ImageContent", typeof(byte[]));
			table.Columns.Add("Criteria", typeof(string));
			lock (locker)
			{
				string[] files = Directory.GetFiles(Folder("queue"), "*.pdf");
				Array.Sort(files);
				foreach (string file in files)
				{
					table.Rows.Add(File.ReadAllBytes(file), Path.GetFileName(file));
				}
			}
			return Answer(table);
		}

		[WebMethod]
		public Response MarkDocumentPrinted(string guid, string pin, string user, string criteria, string doc_info)
		{
			if (!Known(guid, pin, user))
			{
				return Refused("Unknown instance.");
			}
			lock (locker)
			{
				string name = Path.GetFileName(criteria);
				string queued = Path.Combine(Folder("queue"), name);
				if (!File.Exists(queued))
				{
					return Failed("No such document: " + criteria);
				}
				string printed = Path.Combine(Folder("printed"), name);
				File.Delete(printed);
				File.Move(queued, printed);
				File.WriteAllText(printed + ".txt", doc_info);
			}
			return Answer(null);
		}

		[WebMethod]
		public Response ClearOldDocuments(string guid, string pin, string user)
		{
			if (!Known(guid, pin, user))
			{
				return Refused("Unknown instance.");
			}
			lock (locker)
			{
				foreach (string info in Directory.GetFiles(Folder("printed"), "*.txt"))
				{
					if (File.GetLastWriteTime(info) < DateTime.Now - Retention)
					{
						File.Delete(info.Substring(0, info.Length - 4));
						File.Delete(info);
					}
				}
			}
			return Answer(null);
		}

		[WebMethod]
		public Response LogEvent(string guid, string pin, string user, string logtype, string logseverity, string shortmessage, string message)
		{
			return Record("events.log", guid, pin, user, logtype + " " + logseverity + " " + shortmessage + Environment.NewLine + message);
		}

		[WebMethod]
		public Response SendEmail(string guid, string pin, string user, string subject, string content)
		{
			return Record("outbox.txt", guid, pin, user, "Subject: " + subject + Environment.NewLine + content);
		}

		[WebMethod]
		public Response TestConnectivity()
		{
			return Answer(null);
		}

		[WebMethod]
		public Response CheckForUpdates(string guid, string pin, string user, string client_version, string updater_version)
		{
			if (!Known(guid, pin, user))
			{
				return Refused("Unknown instance.");
			}
			DataTable table = new DataTable("Updates");
			table.Columns.Add("ClientNeedsUpdating", typeof(bool));
			table.Columns.Add("UpdaterNeedsUpdating", typeof(bool));
			table.Rows.Add(Newer("AutoPrintClient.exe", client_version), Newer("AutoPrintUpdater.exe", updater_version));
			return Answer(table);
		}

		[WebMethod]
		public Response DownloadUpdate(string guid, string pin, string user)
		{
			if (!Known(guid, pin, user))
			{
				return Refused("Unknown instance.");
			}
			return Answer(Updates("ClientUpdate", "AutoPrintClient.exe", "ServiceUpdate", "AutoPrintService.exe", "SharedLibUpdate", "AutoPrintLib.dll",
				"Library1Update", "TallComponents.Imaging.dll", "Library2Update", "TallComponents.PDF.Rasterizer.dll"));
		}

		[WebMethod]
		public Response DownloadUpdaterUpdate(string guid, string pin, string user)
		{
			if (!Known(guid, pin, user))
			{
				return Refused("Unknown instance.");
			}
			return Answer(Updates("UpdaterUpdate", "AutoPrintUpdater.exe"));
		}

		private static Response Answer(DataTable table)
		{
			Response response = new Response();
			response.ResponseData = new DataSet("ResponseData");
			if (table != null)
			{
				response.ResponseData.Tables.Add(table);
			}
			return response;
		}

		// ErrorNumber > 0: the library takes the instance for inactive.
		private static Response Refused(string message)
		{
			Response response = new Response();
			response.ErrorNumber = 1;
			response.ErrorMessage = message;
			return response;
		}

		private static Response Failed(string message)
		{
			Response response = new Response();
			response.ErrorNumber = -1;
			response.ErrorMessage = message;
			return response;
		}

		private static Response Record(string file, string guid, string pin, string user, string text)
		{
			if (!Known(guid, pin, user))
			{
				return Refused("Unknown instance.");
			}
			lock (locker)
			{
				Append(file, DateTime.Now.ToString("s") + " " + guid + " " + text + Environment.NewLine);
			}
			return Answer(null);
		}

		private static bool Known(string guid, string pin, string user)
		{
			lock (locker)
			{
				foreach (string[] instance in Lines("instances.txt"))
				{
					if (instance.Length == 3 && instance[0] == guid && instance[1] == user && instance[2] == pin)
					{
						return true;
					}
				}
			}
			return false;
		}

		// A file in the updates directory that is newer than the version the instance has.
		private static bool Newer(string file, string version)
		{
			string path = Path.Combine(Folder("updates"), file);
			if (!File.Exists(path))
			{
				return false;
			}
			Version have;
			return !Version.TryParse(version, out have) || new Version(FileVersionInfo.GetVersionInfo(path).FileVersion) > have;
		}

		// One row: for each column name and file, the bytes of that file in the updates directory, or DBNull.
		private static DataTable Updates(params string[] columnsAndFiles)
		{
			DataTable table = new DataTable("Updates");
			object[] values = new object[columnsAndFiles.Length / 2];
			for (int i = 0; i < values.Length; i++)
			{
				table.Columns.Add(columnsAndFiles[2 * i], typeof(byte[]));
				string path = Path.Combine(Folder("updates"), columnsAndFiles[2 * i + 1]);
				values[i] = File.Exists(path) ? (object)File.ReadAllBytes(path) : DBNull.Value;
			}
			table.Rows.Add(values);
			return table;
		}

		// The lines of a data file split at white space, blank lines left out.
		private static string[][] Lines(string file)
		{
			string path = Path.Combine(DataFolder, file);
			if (!File.Exists(path))
			{
				return new string[0][];
			}
			return Array.ConvertAll(Array.FindAll(File.ReadAllLines(path), line => line.Trim() != string.Empty),
				line => line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
		}

		private static void Append(string file, string text)
		{
			File.AppendAllText(Path.Combine(DataFolder, file), text + Environment.NewLine);
		}

		private static string Folder(string name)
		{
			return Directory.CreateDirectory(Path.Combine(DataFolder, name)).FullName;
		}
	}
}
