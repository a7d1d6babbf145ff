using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;

namespace AutoPrint.Tests
{
	// The X display that the client runs on (Xvfb, openbox, trayer), seen and driven through xdotool and
	// xwininfo: Mono names the X window of each control after its text.
	public static class Desktop
	{
		public static string Output(string file, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(file, arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output.Trim();
			}
		}

		// The visible windows with that name (a regular expression), first the oldest.
		public static string[] Visible(string name)
		{
			// The name is anchored with ^ and $, so "OK" doesn't match a longer window name that
			// contains it.
			string ids = Output("xdotool", "search --onlyvisible --name \"^" + name + "$\"");
			// Empty output gives no ids, not one empty id.
			return ids == string.Empty ? new string[0] : ids.Split('\n');
		}

		public static bool Shows(string name)
		{
			return Installation.WaitFor(() => Visible(name).Length > 0, 30);
		}

		public static bool Hides(string name)
		{
			return Installation.WaitFor(() => Visible(name).Length == 0, 30);
		}

		public static void Click(string name, int x = 5, int y = 5)
		{
			// The result is not checked: if the window never shows, the [0] below throws.
			Shows(name);
			Output("xdotool", string.Format("mousemove --window {0} {1} {2} click 1", Visible(name)[0], x, y));
			// The pause gives the client time to handle the click before the next step.
			Thread.Sleep(500);
		}

		public static void Keys(string keys)
		{
			Output("xdotool", "key --delay 100 " + keys);
			Thread.Sleep(500);
		}

		public static void Type(string text)
		{
			Output("xdotool", "type --delay 50 " + text);
		}

		// The OK buttons on the screen: each MessageBox has one, and so has the activation dialog.
		public static int Messages()
		{
			return Visible("OK").Length;
		}

		// The icons in the tray (trayer's panel holds one window of its own, 1x1).
		public static string[] TrayIcons()
		{
			MatchCollection icons = Regex.Matches(Output("xwininfo", "-children -name panel"), @"(0x[0-9a-f]+) .*\)  (?!1x1\+)\d+x\d+");
			string[] ids = new string[icons.Count];
			for (int i = 0; i < ids.Length; i++)
			{
				ids[i] = icons[i].Groups[1].Value;
			}
			return ids;
		}

		public static void DoubleClickTrayIcon()
		{
			Output("xdotool", "mousemove --window " + TrayIcons()[0] + " 5 5 click --repeat 2 1");
		}

		public static void CloseClients()
		{
			// -f matches the whole command line, so clients started through mono and through the
			// named runtime are both killed; the sleep lets them exit.
			Output("pkill", "-f AutoPrintClient.exe");
			Thread.Sleep(1000);
		}
	}
}
