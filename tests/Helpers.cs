using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PatSrch.Tests
{
	static class Ui
	{
		public static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		public static void Call(object o, Type type, string method, params object[] args)
		{
			type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(o, args);
		}

		// Runs act while each message box it shows is answered, as a user would, by clicking the
		// next of the answers (OK when none is left; the first button when the box lacks it);
		// returns the texts that the boxes showed.
		public static List<string> Answering(Action act, params string[] answers)
		{
			var shown = new List<string>();
			var next = new Queue<string>(answers);
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += delegate
			{
				foreach (Form box in Application.OpenForms)
				{
					if (box.GetType().Name != "MessageBoxForm" || !box.Visible || box.Tag != null)
						continue;
					box.Tag = "answered";
					shown.Add((string)Field(box, "msgbox_text"));
					string answer = next.Count > 0 ? next.Dequeue() : "OK";
					Button[] buttons = ((Button[])Field(box, "buttons")).Where(button => button != null).ToArray();
					(buttons.FirstOrDefault(button => button.Text == answer) ?? buttons[0]).PerformClick();
					return;
				}
			};
			timer.Start();
			try { act(); }
			finally { timer.Dispose(); }
			return shown;
		}
	}

	// The practice program's stand-in: socat receiving the messages posted to its window class.
	sealed class PracticeProgram : IDisposable
	{
		readonly string socket;
		readonly Process socat;

		public PracticeProgram(string windowClass = "frend32class")
		{
			socket = "/tmp/" + windowClass;
			File.Delete(socket);
			socat = Process.Start(new ProcessStartInfo("socat", "-u UNIX-RECV:" + socket + " STDOUT")
				{ UseShellExecute = false, RedirectStandardOutput = true });
			for (int i = 0; i < 50 && !File.Exists(socket); i++)
				Thread.Sleep(100);
		}

		public string NextMessage()
		{
			var line = System.Threading.Tasks.Task.Run(() => socat.StandardOutput.ReadLine());
			return line.Wait(5000) ? line.Result : null;
		}

		public void Dispose()
		{
			socat.Kill();
			socat.WaitForExit();
			File.Delete(socket);
		}
	}
}
