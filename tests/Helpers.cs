using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The forms and the one console are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DravoTix.Tests
{
	internal delegate bool Condition();

	internal static class Helpers
	{
		/// <summary>
		/// A new empty folder for one test.
		/// </summary>
		public static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "dravotix-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir + "/";
		}

		/// <summary>
		/// Pumps window messages until the condition holds or ten seconds pass.
		/// </summary>
		public static bool WaitFor(Condition cond)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!cond())
			{
				if (DateTime.Now > end) return false;
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return true;
		}

		/// <summary>
		/// A field of an object, private ones too.
		/// </summary>
		public static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		/// <summary>
		/// Clicks a control as the mouse does.
		/// </summary>
		public static void Click(Control c)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// Presses a key in a control as the keyboard does.
		/// </summary>
		public static void Key(Control c, Keys key)
		{
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { new KeyEventArgs(key) });
		}

		/// <summary>
		/// Runs the action on the window's thread and closes the message box it shows; gives the
		/// box's text.
		/// </summary>
		public static string CloseNextBox(Control owner, ThreadStart action)
		{
			string text = null;
			bool done = false;
			MethodInvoker close = delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f.GetType().Name == "MessageBoxForm" && text == null)
					{
						text = (string)Field(f, "msgbox_text");
						f.Close();
						return;
					}
			};
			// The box runs its own message loop, which takes messages posted from another thread.
			Thread t = new Thread(delegate()
			{
				while (!done && text == null)
				{
					Thread.Sleep(100);
					try { owner.BeginInvoke(close); }
					catch (InvalidOperationException) { }
				}
			});
			t.Start();
			try { action(); }
			finally { done = true; }
			t.Join();
			return text;
		}

		[DllImport("libc")]
		private static extern int dup(int fd);
		[DllImport("libc")]
		private static extern int dup2(int fd, int fd2);
		[DllImport("libc")]
		private static extern int open(string path, int flags, int mode);
		[DllImport("libc")]
		private static extern int close(int fd);

		/// <summary>
		/// What native code writes to standard output while the action runs.
		/// </summary>
		public static string NativeStdout(ThreadStart action)
		{
			string file = Path.GetTempFileName();
			int saved = dup(1);
			int fd = open(file, 0x241, 0x1b6);
			dup2(fd, 1);
			close(fd);
			try { action(); }
			finally
			{
				dup2(saved, 1);
				close(saved);
			}
			return File.ReadAllText(file);
		}
	}
}
