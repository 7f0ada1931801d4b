/*
 * Drives the PocketDC main window end to end. Each test points PDCForm.ini_filename at a fresh
 * temporary config.ini, starts a local Hub with one registered nick, and opens a PDCForm. It then
 * clicks toolbar buttons, menu items and page controls found by private field name through
 * Helpers.Field, and checks the resulting tabs, chat log, user list and ini values. Other users
 * are Probe clients joined to the same hub. Dispose disconnects them and the form before stopping
 * the hub. Connections and window updates arrive asynchronously, so most checks poll with
 * Helpers.WaitFor.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using DravoTix;
using DravoTix.PocketDC;
using PocketDC;
using StubHub;
using Xunit;

namespace DravoTix.Tests
{
	/// <summary>
	/// PocketDC's pages and commands, through the PDCForm that Main builds, against the stand-in hub.
	/// </summary>
	public class ProgramTests : IDisposable
	{
		private string dir;
		private Hub hub;
		private PDCForm form;
		private ArrayList probes = new ArrayList();

		public ProgramTests()
		{
			dir = Helpers.TempDir();
			// This is set before any PDCForm is built, so the form reads and writes settings in
			// this test's own folder.
			PDCForm.ini_filename = dir + "config.ini";
			Hashtable regs = new Hashtable();
			regs["reg"] = "secret";
			// Nick "reg" is registered with password "secret"; the quick-connect and favourite-hub
			// tests log in with it. Address takes the real port from hub.Port after Start.
			hub = new Hub(0, "Test Hub", "The topic", regs);
			hub.Start();
		}

		public void Dispose()
		{
			// Some tests dispose the form themselves, through Close or the Exit menu, so only a
			// live form is disconnected and disposed here.
			if (form != null && !form.IsDisposed)
			{
				form.client.Disconnect();
				form.Dispose();
			}
			foreach (Probe p in probes) p.Client.Disconnect();
			hub.Stop();
		}

		#region Helpers

		private string Address { get { return "127.0.0.1:" + hub.Port; } }

		private void Open()
		{
			form = new PDCForm();
			form.Show();
			Assert.True(Helpers.WaitFor(delegate { return form.Visible; }));
		}

		/// <summary>
		/// Disposing the form writes its settings to the ini; tests that read column widths or
		/// favourites from the ini call this first.
		/// </summary>
		private void Close()
		{
			form.client.Disconnect();
			form.Dispose();
		}

		private TabControl Tabs { get { return (TabControl)Helpers.Field(form, "tabs"); } }
		private object Chat { get { return Helpers.Field(form, "chat"); } }
		private TabPage ChatPage { get { return ((tab_Chat)Chat).Page; } }
		private string ChatLog { get { return Box(Chat, "textBox2").Text; } }
		private ListView Users { get { return (ListView)Helpers.Field(Chat, "pusers_list"); } }

		private static TextBox Box(object page, string name) { return (TextBox)Helpers.Field(page, name); }
		private static Button Btn(object page, string name) { return (Button)Helpers.Field(page, name); }
		private static MenuItem Item(object page, string name) { return (MenuItem)Helpers.Field(page, name); }
		private void Press(string button) { Helpers.Click((Control)Helpers.Field(form, button)); }

		private string Ini(string section, string key)
		{
			// A new reader is opened on each call. A missing key returns null, which the tests
			// assert for values that must not have been written.
			using (TInifile ini = new TInifile(PDCForm.ini_filename)) return ini.ReadString(section, key, null);
		}

		private bool Shown(string text)
		{
			return Helpers.WaitFor(delegate { return ChatLog.Contains(text); });
		}

		/// <summary>
		/// Waiting for a non-empty user list, not just an Active state, ensures the hub's user data
		/// has reached the chat page. An empty nick logs in with the saved nick, as the settings
		/// test shows with "carol".
		/// </summary>
		private void ConnectAs(string nick)
		{
			Press("toolButton2");
			Box(form.tab_qcon, "textBox1").Text = Address;
			Box(form.tab_qcon, "textBox2").Text = nick;
			Btn(form.tab_qcon, "button2").PerformClick();
			Assert.True(Helpers.WaitFor(delegate { return form.client.State == ConnectionState.Active && Users.Items.Count > 0; }));
		}

		private Probe Join(string nick)
		{
			Probe p = new Probe(nick);
			// The description is set before connecting, so other clients see it, for example
			// "bob's", in their user lists.
			p.Set.UserSettings.Description = nick + "'s";
			probes.Add(p);
			p.Client.Connect(Address);
			Assert.True(Helpers.WaitFor(delegate { return p.Client.State == ConnectionState.Active; }));
			return p;
		}

		private TabPage Tab(string title)
		{
			foreach (TabPage page in Tabs.TabPages)
				if (page.Text == title) return page;
			return null;
		}

		#endregion

		[Fact]
		public void Start_WritesTheGuidOnceAndRefusesASecondCopy()
		{
			// The program runs as a separate process and reads the config.ini next to its own
			// assembly, so the ini is written there.
			string exe = new Uri(typeof(PDCForm).Assembly.CodeBase).LocalPath;
			string ini = Path.GetDirectoryName(exe) + "/config.ini";
			File.WriteAllText(ini, "[Application]\nAllowMultipleInstances=0\n");
			Process first = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\""));
			try
			{
				string guid = "";
				Assert.True(Helpers.WaitFor(delegate
				{
					// Read from a stream: an ini opened by name is written back when disposed, which
					// would race with the program's own write.
					using (FileStream fs = File.OpenRead(ini)) using (TInifile inf = new TInifile(fs)) guid = inf.ReadString("Application", "GUID", "");
					// A 36-character GUID in the ini and a window titled DClient.FullAppName
					// together show the first copy has fully started before the second is
					// launched.
					return guid.Length == 36 && NativeMethods.FindWindow(null, DClient.FullAppName) != IntPtr.Zero;
				}));

				ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + exe + "\"");
				si.UseShellExecute = false;
				si.RedirectStandardOutput = true;
				Process second = Process.Start(si);
				bool ended = second.WaitForExit(30000);
				// The second copy is killed if it has not exited within 30 seconds, so a hung
				// process cannot outlive the test.
				if (!ended) second.Kill();
				Assert.True(ended);
				Assert.Contains("One copy of this program has already run!", second.StandardOutput.ReadToEnd());
				// The GUID is unchanged, so the refused copy does not rewrite it.
				using (TInifile inf = new TInifile(ini)) Assert.Equal(guid, inf.ReadString("Application", "GUID", ""));
			}
			finally
			{
				first.Kill();
			}
		}

		[Fact]
		public void Window_HasItsTitleAndToolbar()
		{
			SplashScreen.Start();
			Open();
			// No splash is left once the window has loaded.
			Assert.True(Helpers.WaitFor(delegate { return typeof(SplashScreen).GetField("splashThread", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null) == null; }));
			Assert.Equal("PocketDC 1.0", form.Text);
			for (int i = 1; i <= 10; i++)
			{
				Control b = (Control)Helpers.Field(form, "toolButton" + i);
				Assert.True(form.Controls.Contains(b));
				// 5, 6 and 7 are placeholders; the keyboard (10) is there on Windows CE only.
				Assert.Equal(i < 5 || i == 8 || i == 9, b.Enabled);
			}
			Assert.Equal(-1, NativeMethods.ShowKeyBoard(true));
		}

		[Fact]
		public void QuickConnect_ConnectsAndCancelOnlyCloses()
		{
			Open();
			Press("toolButton2");
			Assert.Same(form.tab_qcon.Page, Tabs.SelectedTab);
			// Cancel (button1) removes the quick-connect page and saves nothing, so LastQuickHub
			// is still absent.
			Btn(form.tab_qcon, "button1").PerformClick();
			Assert.False(Tabs.TabPages.Contains(form.tab_qcon.Page));
			Assert.Null(Ini("Settings", "LastQuickHub"));

			Item(form, "menuItem14").PerformClick();
			Box(form.tab_qcon, "textBox1").Text = Address;
			Box(form.tab_qcon, "textBox2").Text = "reg";
			Box(form.tab_qcon, "textBox3").Text = "secret";
			// Return in the address box connects like the button. It saves the address as
			// LastQuickHub and selects the chat page before the login completes.
			Helpers.Key(Box(form.tab_qcon, "textBox1"), Keys.Return);
			Assert.Equal(Address, Ini("Settings", "LastQuickHub"));
			Assert.Same(ChatPage, Tabs.SelectedTab);
			Assert.True(Helpers.WaitFor(delegate { return form.client.State == ConnectionState.Active; }));
			Assert.True(Shown("*** Logged in as reg."));
		}

		[Fact]
		public void HubChat_SaysRecallsSavesFavouritesAndCloses()
		{
			Open();
			// The "*** bob joins." line checked below is expected with this setting turned on
			// before connecting.
			form.set.MainSettings.isShowComeBacks = true;
			ConnectAs("alice");
			Assert.True(Shown("HubTopic - The topic"));
			Assert.True(Helpers.WaitFor(delegate { return ChatPage.Text == "Test Hub"; }));

			TextBox say = Box(Chat, "textBox1");
			say.Text = "hello";
			Btn(Chat, "button1").PerformClick();
			// Chat lines end with "] <nick> text\r\n", the bracket closing the prefix before the
			// nick. Sending also empties the input box.
			Assert.True(Shown("] <alice> hello\r\n"));
			Assert.Equal("", say.Text);
			say.Text = "draft";
			// Down recalls the last line sent in place of the unsent draft, and Up brings the
			// draft back.
			Helpers.Key(say, Keys.Down);
			Assert.Equal("hello", say.Text);
			Helpers.Key(say, Keys.Up);
			Assert.Equal("draft", say.Text);

			say.Text = "/fav";
			Helpers.Key(say, Keys.Return);
			Assert.True(Shown("*** Favorite hub added."));
			// The command is matched regardless of case. A second /fav for the same hub updates
			// the existing entry instead of adding another.
			say.Text = "/FAV";
			Helpers.Key(say, Keys.Return);
			Assert.True(Shown("*** Favorite hub update info."));

			Join("bob");
			Assert.True(Shown("*** bob joins."));
			// menuItem2 clears the log; menuItem1 closes the chat page and disconnects from the
			// hub.
			Item(Chat, "menuItem2").PerformClick();
			Assert.Equal("", ChatLog);
			Item(Chat, "menuItem1").PerformClick();
			Assert.False(Tabs.TabPages.Contains(ChatPage));
			Assert.True(Helpers.WaitFor(delegate { return form.client.State == ConnectionState.None; }));
		}

		[Fact]
		public void UserList_FollowsUsersAndKeepsColumnWidths()
		{
			Open();
			ConnectAs("alice");
			Assert.True(Helpers.WaitFor(delegate { return Users.Items[0].SubItems[1].Text == "5.00 GiB"; }));
			Probe bob = Join("bob");
			StatusBar status = (StatusBar)Helpers.Field(Chat, "pusers_st");
			// Each client shares 5.00 GiB here, so two users give a total of 10.00 GiB in the
			// status bar.
			Assert.True(Helpers.WaitFor(delegate { return status.Text == "Users: 2   Share: 10.00 GiB"; }));
			Assert.Equal("bob", Users.Items[1].Text);
			Assert.Equal("bob's", Users.Items[1].SubItems[2].Text);
			Assert.Equal("<PocketDC V:1.0,M:P,H:1/0/0,S:0>", Users.Items[1].SubItems[3].Text);
			bob.Client.Disconnect();
			Assert.True(Helpers.WaitFor(delegate { return Users.Items.Count == 1; }));
			Assert.Equal("alice", Users.Items[0].Text);

			// The check box switches the chat page from the log to the user list.
			Helpers.Click((CheckBox)Helpers.Field(Chat, "checkBox1"));
			Assert.True(Users.Visible);
			Assert.False(Box(Chat, "textBox2").Visible);

			((ColumnHeader)Helpers.Field(Chat, "pusers_columnHeader3")).Width = 123;
			Close();
			// The width is written under UserList when the form is disposed and read back when a
			// new form opens.
			Assert.Equal("123", Ini("UserList", "columnHeader3.Width"));
			Open();
			Assert.Equal(123, ((ColumnHeader)Helpers.Field(Chat, "pusers_columnHeader3")).Width);
		}

		[Fact]
		public void UserMenu_ActsOnTheChosenUser()
		{
			Open();
			ConnectAs("alice");
			Join("bob");
			Assert.True(Helpers.WaitFor(delegate { return Users.Items.Count == 2; }));
			Helpers.Click((CheckBox)Helpers.Field(Chat, "checkBox1"));
			// With no user selected, the menu shows a box instead of acting. CloseNextBox
			// dismisses it and returns its text.
			Assert.Equal("Choose user first!", Helpers.CloseNextBox(form, delegate { Item(Chat, "u_menuItem3").PerformClick(); }));

			Users.Items[1].Selected = true;
			Item(Chat, "u_menuItem6").PerformClick();
			// This menu item puts the chosen nick and a space into the input box.
			Assert.Equal("bob ", Box(Chat, "textBox1").Text);
			Users.Items[1].SubItems[2].Text = "";
			// Blanking a cell first proves the menu item fetches the user's info again, rather
			// than the cell keeping its old text.
			Item(Chat, "u_menuItem3").PerformClick();
			Assert.True(Helpers.WaitFor(delegate { return Users.Items[1].SubItems[2].Text == "bob's"; }));
			Users.Items[0].SubItems[1].Text = "";
			Users.Items[1].SubItems[1].Text = "";
			// This item refreshes the share column of every row, not only the selected one.
			Item(Chat, "u_menuItem4").PerformClick();
			Assert.True(Helpers.WaitFor(delegate { return Users.Items[0].SubItems[1].Text != "" && Users.Items[1].SubItems[1].Text != ""; }));
			Item(Chat, "u_menuItem1").PerformClick();
			Assert.Equal("bob - Online", Tabs.SelectedTab.Text);
			// Again on an open tab: the tab is shown and no line is written.
			form.SelectPage(ChatPage);
			Item(Chat, "u_menuItem1").PerformClick();
			Assert.Equal("bob - Online", Tabs.SelectedTab.Text);
			// Opening a private chat with a user who already has a tab reuses that tab, so there
			// is still one entry and nothing is written in it.
			Assert.Equal(1, form.privatemes.Count);
			Assert.Equal("", Box(form.privatemes[0], "textBox2").Text);
		}

		[Fact]
		public void PrivateMessages_OpenReuseAndFollowTheUser()
		{
			Open();
			ConnectAs("alice");
			Probe bob = Join("bob");
			// An incoming private message opens a tab titled "nick - Online" without any click,
			// and a second message lands in the same tab.
			bob.Client.MessagePM("alice", "hi there");
			Assert.True(Helpers.WaitFor(delegate { return Tab("bob - Online") != null && form.privatemes.Count == 1; }));
			PrivateTab pt = (PrivateTab)form.privatemes[0];
			Assert.True(Helpers.WaitFor(delegate { return Box(pt, "textBox2").Text.Contains("<bob> hi there"); }));
			bob.Client.MessagePM("alice", "again");
			Assert.True(Helpers.WaitFor(delegate { return Box(pt, "textBox2").Text.Contains("<bob> again"); }));
			Assert.Equal(1, form.privatemes.Count);

			Box(pt, "textBox1").Text = "back";
			Btn(pt, "button1").PerformClick();
			// The probe records private messages it receives as "sender: text".
			Assert.True(Helpers.WaitFor(delegate { return bob.Privates.Contains("alice: back"); }));
			Assert.Contains("<alice> back", Box(pt, "textBox2").Text);

			bob.Client.Disconnect();
			// When the user leaves, the tab title changes to Offline. Sending then writes an error
			// line in the tab instead of a message. When the user rejoins, the title returns to
			// Online.
			Assert.True(Helpers.WaitFor(delegate { return pt.Text == "bob - Offline"; }));
			Box(pt, "textBox1").Text = "lost";
			Helpers.Key(Box(pt, "textBox1"), Keys.Return);
			Assert.Contains("Error! User is offline.", Box(pt, "textBox2").Text);
			Join("bob");
			Assert.True(Helpers.WaitFor(delegate { return pt.Text == "bob - Online"; }));

			Item(pt, "menuItem2").PerformClick();
			Assert.Equal("", Box(pt, "textBox2").Text);
			// Closing the tab also removes it from privatemes.
			Item(pt, "menuItem1").PerformClick();
			Assert.Empty(form.privatemes);
			Assert.False(Tabs.TabPages.Contains(pt.Page));
		}

		[Fact]
		public void Reconnect_UsesTheLastHubOrTheLastQuickConnect()
		{
			// The ini is written before the form opens, so toolButton3 finds a last hub to
			// reconnect to.
			using (TInifile ini = new TInifile(PDCForm.ini_filename)) ini.WriteString("Settings", "LastQuickHub", Address);
			Open();
			Press("toolButton3");
			Assert.Same(ChatPage, Tabs.SelectedTab);
			Assert.True(Helpers.WaitFor(delegate { return form.client.State == ConnectionState.Active && ChatPage.Text == "Test Hub"; }));
			form.client.Disconnect();
			// After disconnecting, the chat page title falls back from the hub name to the
			// address. menuItem15 then reconnects to the same hub.
			Assert.True(Helpers.WaitFor(delegate { return form.client.State == ConnectionState.None && ChatPage.Text == Address; }));
			Item(form, "menuItem15").PerformClick();
			Assert.True(Helpers.WaitFor(delegate { return form.client.State == ConnectionState.Active; }));
		}

		[Fact]
		public void FavouriteHubs_AreAddedConnectedRemovedAndKept()
		{
			Open();
			Press("toolButton4");
			Assert.Same(form.tab_favhubs.Page, Tabs.SelectedTab);
			Btn(form.tab_favhubs, "button2").PerformClick();
			Assert.Same(form.tab_addfavhub.Page, Tabs.SelectedTab);
			// The boxes hold, in order, the name, address, nick and password of the new favourite.
			TextBox[] boxes = (TextBox[])Helpers.Field(form.tab_addfavhub, "boxes");
			boxes[0].Text = "My hub";
			boxes[1].Text = Address;
			boxes[2].Text = "reg";
			boxes[3].Text = "secret";
			Btn(form.tab_addfavhub, "button2").PerformClick();
			Assert.Same(form.tab_favhubs.Page, Tabs.SelectedTab);
			ListView list = (ListView)Helpers.Field(form.tab_favhubs, "listView1");
			Assert.Equal("My hub", list.Items[0].Text);

			list.Items[0].Selected = true;
			Btn(form.tab_favhubs, "button1").PerformClick();
			Assert.True(Helpers.WaitFor(delegate { return form.client.State == ConnectionState.Active; }));
			// Connecting from a favourite logs in with the favourite's own nick.
			Assert.Equal("reg", form.client.HubSettings.Nick);
			Close();

			Open();
			// After reopening, the favourites page lists the entry loaded from the ini. Removing
			// it with button3 and closing leaves Count at 0 and no Address0 key.
			Item(form, "menuItem19").PerformClick();
			list = (ListView)Helpers.Field(form.tab_favhubs, "listView1");
			Assert.Equal(Address, list.Items[0].SubItems[1].Text);
			list.Items[0].Selected = true;
			Btn(form.tab_favhubs, "button3").PerformClick();
			Assert.Equal(0, list.Items.Count);
			Close();
			Assert.Equal("0", Ini("FavHubs", "Count"));
			Assert.Null(Ini("FavHubs", "Address0"));
		}

		[Fact]
		public void Settings_ReachTheNextLoginAndCancelWritesNothing()
		{
			Open();
			Press("toolButton8");
			object page = Helpers.Field(form, "tab_set");
			Box(page, "textBox1").Text = "carol";
			Box(page, "textBox2").Text = "about me";
			Box(page, "textBox3").Text = "c@x.org";
			((ComboBox)Helpers.Field(page, "comboBox1")).SelectedItem = "1";
			((CheckBox)Helpers.Field(page, "checkBox1")).Checked = true;
			((TrackBar)Helpers.Field(page, "trackBar1")).Value = 20;
			// Values are written to the ini as soon as button2 is pressed, before any connection.
			// The check box is stored as "1" and the track bar as its value, 20.
			Btn(page, "button2").PerformClick();
			Assert.Equal("carol", Ini("UserSettings", "Nick"));
			Assert.Equal("1", Ini("MainSettings", "isShowComeBacks"));
			Assert.Equal("20", Ini("MainSettings", "EmulateShare"));

			Probe bob = Join("bob");
			ConnectAs("");
			Assert.True(Helpers.WaitFor(delegate { return bob.User("carol") != null && bob.User("carol").Email == "c@x.org"; }));
			Assert.Equal("about me", bob.User("carol").Description);
			Assert.Equal("1", bob.User("carol").Connection);
			// With EmulateShare at 20, the other users see a share of 2.00 GiB for carol.
			Assert.Equal("2.00 GiB", bob.User("carol").Share);
			Join("dave");
			Assert.True(Shown("*** dave joins."));

			Press("toolButton8");
			Box(page, "textBox1").Text = "erin";
			// Cancel (button1) leaves both the ini and form.set with the previous nick.
			Btn(page, "button1").PerformClick();
			Assert.Equal("carol", Ini("UserSettings", "Nick"));
			Assert.Equal("carol", form.set.UserSettings.Nick);
		}

		[Fact]
		public void About_ShowsAuthorAndCopyright()
		{
			Open();
			string shown = Helpers.NativeStdout(delegate { Press("toolButton9"); });
			Assert.StartsWith("[PocketDC 1.0]\nAuthor:\r\n", shown);
			Assert.Contains("Copyright \u00a9 Sample Studio 2004-2007", shown);
		}

		[Fact]
		public void ChangeLog_OpensWithTheDesktopOpener()
		{
			string opener = Helpers.TempDir();
			// The answer is written whole before it appears under its name.
			File.WriteAllText(opener + "xdg-open", "#!/bin/sh\necho \"$1\" > \"" + opener + "part\" && mv \"" + opener + "part\" \"" + opener + "opened\"\n");
			Process.Start("chmod", "+x \"" + opener + "xdg-open\"").WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH");
			// The folder holding the script is put first on PATH, so the change-log menu runs it.
			// PATH is restored in finally.
			Environment.SetEnvironmentVariable("PATH", opener + ":" + path);
			string log = TApplication.ExePath + "ChangeLog.htm";
			Open();
			try
			{
				Item(form, "menuItem17").PerformClick();
				Assert.True(Helpers.WaitFor(delegate { return File.Exists(opener + "opened"); }));
				// The opener receives the full path of ChangeLog.htm in the program's folder.
				Assert.Equal(log + "\n", File.ReadAllText(opener + "opened"));

				// The file is renamed away to make it missing; the box then names the path it
				// looked for. The finally block renames it back.
				File.Move(log, log + ".away");
				Assert.Equal("ChangeLog file not found! - " + log, Helpers.CloseNextBox(form, delegate { Item(form, "menuItem17").PerformClick(); }));
			}
			finally
			{
				if (File.Exists(log + ".away")) File.Move(log + ".away", log);
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}

		[Fact]
		public void Exit_ClosesAndSavesSettings()
		{
			Open();
			form.tab_favhubs.Add("Kept", Address, "n", "p", "d", "");
			((ColumnHeader)Helpers.Field(Chat, "pusers_columnHeader5")).Width = 77;
			// The Exit menu disposes the form by itself and saves favourites and column widths
			// without a call to Close.
			Item(form, "menuItem9").PerformClick();
			Assert.True(Helpers.WaitFor(delegate { return form.IsDisposed; }));
			Assert.Equal("Kept", Ini("FavHubs", "Name0"));
			Assert.Equal("77", Ini("UserList", "columnHeader5.Width"));
		}
	}
}
