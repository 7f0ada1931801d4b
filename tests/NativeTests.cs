/*
 * Checks the static helpers of TApplication, the console prompts of TConplus and the wrappers in
 * NativeMethods and Memory.NativeMethods. Each test calls them directly and asserts on return
 * values, on text captured by Helpers.NativeStdout, or on files the calls create. The console test
 * swaps Console.In and Console.Out and restores both in finally, so later tests get the real
 * streams back.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DravoTix;
using Xunit;

namespace DravoTix.Tests
{
	/// <summary>
	/// TApplication, TConplus and NativeMethods through the Windows API stand-in of stubs/win32.
	/// </summary>
	public class NativeTests
	{
		#region TApplication, TConplus

		[Fact]
		public void Application_ShowMessageTextReachesTheBox()
		{
			// A message box is read back as printed text: its caption in brackets, then the
			// message. ShowMessage's caption carries the assembly name; ErrorMessage's does not.
			string shown = Helpers.NativeStdout(delegate { TApplication.ShowMessage("Hello 42"); });
			Assert.Equal("[DravoTix Application - Tests.dll]\nHello 42\n", shown);
			shown = Helpers.NativeStdout(delegate { TApplication.ErrorMessage("Broken"); });
			Assert.Equal("[DravoTix Application]\nBroken\n", shown);
		}

		[Fact]
		public void Application_SecondHolderOfAGuidIsTheSecondCopy()
		{
			// A fresh GUID means no earlier run holds the name, so the first call in this process
			// returns false and the second returns true.
			string guid = Guid.NewGuid().ToString();
			Assert.False(TApplication.IsAlreadyRun(guid));
			Assert.True(TApplication.IsAlreadyRun(guid));
		}

		[Fact]
		public void Application_StartEXEStartsAProgramInItsFolder()
		{
			string dir = Helpers.TempDir();
			// The last argument is a full command line with the program name first. The quoted
			// name reaches touch as one argument, and the file appears in dir only if the program
			// runs in that folder.
			Assert.True(TApplication.StartEXE("/bin/touch", dir, EPrioritet.Normal, "touch \"made here\""));
			Assert.True(Helpers.WaitFor(delegate { return File.Exists(dir + "made here"); }));
			// A missing program gives false rather than an exception.
			Assert.False(TApplication.StartEXE(dir + "no-such-program"));
		}

		[Fact]
		public void Conplus_AsksAndReadsNumbersFromTheConsole()
		{
			TextReader oldin = Console.In;
			TextWriter oldout = Console.Out;
			Console.SetOut(new StringWriter());
			// One line answers each call in turn: "n" to Exit, "y" to Ask, "12" to the first
			// GetInt and "abc" to the second, which is not a number and yields 0.
			Console.SetIn(new StringReader("n\ny\n12\nabc\n"));
			try
			{
				TConplus con = new TConplus();
				Assert.False(con.Exit());
				Assert.Equal("n", con.last);
				Assert.True(con.Ask());
				Assert.Equal(12, con.GetInt());
				Assert.Equal(0, con.GetInt());
			}
			finally
			{
				Console.SetIn(oldin);
				Console.SetOut(oldout);
			}
		}

		#endregion

		#region NativeMethods

		[Fact]
		public void Native_ConsoleTitleBeepAndKeyboard()
		{
			Assert.True(NativeMethods.SetConsoleTitle("Title \u043f"));
			string title;
			// The returned count is in characters, so "Title п" gives 7 with the Cyrillic letter
			// counted once.
			Assert.Equal(7, NativeMethods.GetConsoleTitle(out title));
			Assert.Equal("Title \u043f", title);
			// A title longer than 256 characters fits the buffer.
			Assert.True(NativeMethods.SetConsoleTitle(new string('t', 300)));
			Assert.Equal(300, NativeMethods.GetConsoleTitle(out title));
			Assert.Equal(new string('t', 300), title);
			Assert.True(NativeMethods.Beep());
			// The on-screen keyboard exists on Windows CE only.
			Assert.Equal(-1, NativeMethods.ShowKeyBoard(true));
		}

		[Fact]
		public void Native_FindWindowFindsAShownForm()
		{
			string title = "Find me " + Guid.NewGuid().ToString("N");
			using (Form f = new Form())
			{
				f.Text = title;
				f.Show();
				// The form becomes findable only after it has been shown, so the lookup is polled.
				Assert.True(Helpers.WaitFor(delegate { return NativeMethods.FindWindow(null, title) != IntPtr.Zero; }));
			}
			Assert.Equal(IntPtr.Zero, NativeMethods.FindWindow(null, "Nobody has this title"));
		}

		[Fact]
		public void Memory_AllocatesGrowsAndFrees()
		{
			IntPtr p = DravoTix.Memory.NativeMethods.AllocHGlobal(8);
			Assert.Equal(0L, Marshal.ReadInt64(p));
			Marshal.WriteInt32(p, 0x12345678);
			// ReAllocHGlobal may move the block, so p is replaced. The first four bytes survive,
			// and bytes well past the old size, such as offset 4000, read as zero.
			p = DravoTix.Memory.NativeMethods.ReAllocHGlobal(p, new IntPtr(4096));
			Assert.Equal(0x12345678, Marshal.ReadInt32(p));
			Assert.Equal(0, Marshal.ReadInt32(p, 4000));
			DravoTix.Memory.NativeMethods.FreeHGlobal(p);
			// Freeing a zero pointer throws ArgumentException rather than being ignored.
			Assert.Throws<ArgumentException>(delegate { DravoTix.Memory.NativeMethods.FreeHGlobal(IntPtr.Zero); });
		}

		#endregion
	}
}
