/*
 * Main window of a hub chat client: it builds a tab control above a bottom row of tool buttons,
 * creates a DClient from a Settings object, and routes the client's events to the chat tab and to
 * its own private-message and user-state handlers. Startup runs Main, which calls isRun to read
 * the ini file, then shows the splash and calls Application.Run; Load restores settings and
 * Dispose saves them to the same file. Tabs are attached lazily by SelectPage, and each attached
 * page's Name holds its tab index, which RemovePage renumbers. Client events that arrive off the
 * UI thread are marshalled onto it with Invoke.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using DravoTix;
using DravoTix.PocketDC;
using DravoTix.Threading;

namespace PocketDC
{
	#region Main Form

	public sealed class PDCForm : Form
	{
		// Fields
		internal static string	ini_filename = TApplication.ExePath + "config.ini";
		/// <summary>
		/// isRun overwrites this from the ini file before Main reads it, so its initial value only
		/// matters if that read is skipped.
		/// </summary>
		internal static bool	v_showsplashscreen = true;
		/// <summary>
		/// Replaced by the ini integer in isRun; if reading it throws, this HalfScreen default
		/// stays.
		/// </summary>
		internal static SplashScreen.ShowStyle	v_splashscreen_style = SplashScreen.ShowStyle.HalfScreen;

		/// <summary>
		/// Created in the constructor from set; its events drive the chat tab and the private tabs.
		/// </summary>
		internal DravoTix.PocketDC.DClient		client = null;
		internal DravoTix.PocketDC.Settings	set = new DravoTix.PocketDC.Settings();
		//---
		private System.Windows.Forms.TabControl tabs;
		/// <summary>
		/// The tab objects are built in the constructor with a reference to this form; their Page
		/// is only attached when SelectPage is called.
		/// </summary>
		private tab_Settings tab_set	= null;
		internal tab_QConnect tab_qcon	= null;
		private tab_Chat chat			= null;
		internal tab_FavHubs tab_favhubs= null;
		internal tab_addFavHub tab_addfavhub= null;
		private DravoTix.Component.ToolButton toolButton1;
		private DravoTix.Component.ToolButton toolButton2;
		private DravoTix.Component.ToolButton toolButton3;
		private DravoTix.Component.ToolButton toolButton4;
		private DravoTix.Component.ToolButton toolButton5;
		private DravoTix.Component.ToolButton toolButton6;
		private DravoTix.Component.ToolButton toolButton7;
		private DravoTix.Component.ToolButton toolButton8;
		private DravoTix.Component.ToolButton toolButton9;
		private ContextMenu contextMenu1;
		private MenuItem menuItem8;
		private MenuItem menuItem14;
		private MenuItem menuItem15;
		private MenuItem menuItem13;
		private MenuItem menuItem12;
		private MenuItem menuItem11;
		private MenuItem menuItem1;
		private DravoTix.Component.ToolButton toolButton10;
		private MenuItem menuItem9;
		private MenuItem menuItem16;
		private MenuItem menuItem17;
		private MenuItem menuItem18;
		private MenuItem menuItem19;

		/// <summary>
		/// Starts at E16 and becomes E32 in InitializeComponent when the working area is over 320
		/// in both width and height.
		/// </summary>
		private DravoTix.Component.ToolButtonSize currentToolBarSize = DravoTix.Component.ToolButtonSize.E16;

		internal Font globalfont	= new Font("Tahoma", 8, FontStyle.Regular);
		internal Font globalbfont	= new Font("Tahoma", 10, FontStyle.Regular);
		internal Font globalbfont2	= new Font("Tahoma", 12, FontStyle.Regular);
		/// <summary>
		/// Created in the constructor, used by GetSize to measure text, and released in Dispose.
		/// </summary>
		private Graphics g;

		internal string tempa = "T";
		internal string tempb = "narod.gde.krykozabla.net.ru";
		internal string tempc = "TTTTTTTTTTTTTTT";
		/// <summary>
		/// Set to 20 on WinCE when the working area is wider than 320, otherwise 0.
		/// </summary>
		internal int VGAMinus = 0;

		/// <summary>
		/// Holds -1 until GetScrollSize runs in the constructor.
		/// </summary>
		private int scrlsize = -1;

		/// <summary>
		/// Holds every PrivateTab created by cpri; OnUserStateChange searches it by nick.
		/// </summary>
		internal System.Collections.ArrayList privatemes = new System.Collections.ArrayList();
		/// <summary>
		/// Lets OnPrivate marshal cpri onto the tabs' thread.
		/// </summary>
		internal delegate void PrivateChange(string vUser, string vText);
		/// <summary>
		/// One args object is reused for each private line passed to PrivateTab.OnChat.
		/// </summary>
		private TextEventArgs te = new TextEventArgs();
		/// <summary>
		/// Loop and index fields used by RemovePage and cpri.
		/// </summary>
		private int n;
		private int m;
		private int k;
		private int i;

		// Constructor
		public PDCForm()
		{
			g = CreateGraphics();
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				if (Screen.PrimaryScreen.WorkingArea.Width > 320)
					VGAMinus = 20;
			}

            // The scroll bar width is read before any layout that might use ScrollSize.
            GetScrollSize();

			// The buttons must exist before toolButton10 is enabled below.
			InitializeComponent();

			client = new DClient(set);

			// The tabs are created before the event wiring, because the handlers below belong to
			// chat.
			tab_qcon = new tab_QConnect(this);
			tab_set = new tab_Settings(this);
			chat = new tab_Chat(this);
			// The on-screen keyboard button is usable only on WinCE.
			toolButton10.Enabled = Environment.OSVersion.Platform == PlatformID.WinCE;

			client.DisplayChange += new TextEventHandler(chat.OnChat);
			client.ConnectionChange += new ConnectionChangeEventHandler(chat.OnConnection);
			client.UserStateChange += new UserStateEventHandler(chat.OnUserStateChange);
			client.UserListChange += new UserListEventHandler(chat.OnUserListChange);
			client.HubTopicChange += new TextEventHandler(chat.HubTopicChange);
			// chat and this form both handle UserStateChange; this form's handler updates the
			// private tab captions.
			client.UserStateChange += new UserStateEventHandler(OnUserStateChange);
			client.PrivateChange += new PrivateEventHandler(OnPrivate);
			Text = DClient.FullAppName;
			
			// These must exist before Load, because LoadSettings calls tab_favhubs.
			tab_favhubs = new tab_FavHubs(this);
			tab_addfavhub = new tab_addFavHub(this);

		}

		/// <summary>
		/// The enum value is used as the button's pixel size when toolButton10 is pinned to the
		/// right edge.
		/// </summary>
		private int CurrentToolBarSize
		{
			get { return (int)currentToolBarSize; }
		}

		/// <summary>
		/// Gives the toolbar's offset up from the bottom of the working area. With a size value of
		/// 16, WinCE gives 17 and the desktop gives 40, leaving extra room.
		/// </summary>
		internal int ToolBarLocation
		{
			get
			{ 
			    if (Environment.OSVersion.Platform == PlatformID.WinCE) 
					return (int)currentToolBarSize + 1;
			    else
					return (int)currentToolBarSize + 24;
			}
		}

		/// <summary>
		/// A throwaway scroll bar is created only to read the platform's default width.
		/// </summary>
		private void GetScrollSize()
		{
			VScrollBar sb = new VScrollBar();
			scrlsize = sb.Size.Width;
		}

		internal int ScrollSize
		{
			get { return scrlsize; }
		}

		/// <summary>
		/// Settings are written on every explicit Dispose call, including when the form closes,
		/// but not from the finalizer.
		/// </summary>
		protected override void Dispose(bool disposing) 
		{
			if (disposing)
			{
				SaveSettings();
				g.Dispose();
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// The toolbar size is chosen before the buttons are created, because each button copies
		/// it. Each button's image key is its index, "x" and the ImageSize. Buttons 1 to 9 run left
		/// to right, 2 pixels apart; toolButton10 is pinned to the right edge. The tabs fill the
		/// working area height minus 3 and ToolBarLocation.
		/// </summary>
		private void InitializeComponent()
		{
			this.Size = new Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height);
			if (Size.Width > 320 && Size.Height > 320)
			{
				currentToolBarSize = DravoTix.Component.ToolButtonSize.E32;
            }

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PDCForm));
			this.tabs = new System.Windows.Forms.TabControl();
			this.toolButton1 = new DravoTix.Component.ToolButton();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this.menuItem17 = new System.Windows.Forms.MenuItem();
			this.menuItem18 = new System.Windows.Forms.MenuItem();
			this.menuItem19 = new System.Windows.Forms.MenuItem();
			this.toolButton2 = new DravoTix.Component.ToolButton();
			this.toolButton3 = new DravoTix.Component.ToolButton();
			this.toolButton4 = new DravoTix.Component.ToolButton();
			this.toolButton5 = new DravoTix.Component.ToolButton();
			this.toolButton6 = new DravoTix.Component.ToolButton();
			this.toolButton7 = new DravoTix.Component.ToolButton();
			this.toolButton8 = new DravoTix.Component.ToolButton();
			this.toolButton9 = new DravoTix.Component.ToolButton();
			this.toolButton10 = new DravoTix.Component.ToolButton();
			// 
			// tabs
			// 
			this.tabs.Location = new System.Drawing.Point(0, 0);
			this.tabs.SelectedIndex = 0;
			this.tabs.Size = new System.Drawing.Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height - 3 - ToolBarLocation);
			// 
			// toolButton1
			// 
			this.toolButton1.ButtonSizeType = this.currentToolBarSize;
			this.toolButton1.ClickMenu = this.contextMenu1;
			this.toolButton1.ColorBack = System.Drawing.SystemColors.Control;
			this.toolButton1.Image = ((System.Drawing.Image)(resources.GetObject("1x"+this.toolButton1.ImageSize.ToString())));
			this.toolButton1.Location = new System.Drawing.Point(3, Screen.PrimaryScreen.WorkingArea.Height - ToolBarLocation - 1);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.Add(this.menuItem8);
			this.contextMenu1.MenuItems.Add(this.menuItem18);
			// 
			// menuItem8
			// 
			this.menuItem8.MenuItems.Add(this.menuItem14);
			this.menuItem8.MenuItems.Add(this.menuItem15);
			this.menuItem8.MenuItems.Add(this.menuItem13);
			this.menuItem8.MenuItems.Add(this.menuItem12);
			this.menuItem8.MenuItems.Add(this.menuItem16);
			this.menuItem8.MenuItems.Add(this.menuItem17);
			this.menuItem8.MenuItems.Add(this.menuItem11);
			this.menuItem8.MenuItems.Add(this.menuItem1);
			this.menuItem8.MenuItems.Add(this.menuItem9);
			this.menuItem8.Text = "File";
			// 
			// menuItem18
			// 
			this.menuItem18.MenuItems.Add(this.menuItem19);
			this.menuItem18.Text = "View";
			// 
			// menuItem19
			// 
			this.menuItem19.Text = "Favorite Hubs";
			this.menuItem19.Click += new System.EventHandler(this.toolButton4_Click);
			// 
			// menuItem14
			// 
			this.menuItem14.Text = "Quick connect";
			this.menuItem14.Click += new System.EventHandler(this.toolButton2_Click);
			// 
			// menuItem15
			// 
			this.menuItem15.Text = "Reconnect";
			this.menuItem15.Click += new System.EventHandler(this.toolButton3_Click);
			// 
			// menuItem13
			// 
			this.menuItem13.Text = "-";
			// 
			// menuItem12
			// 
			this.menuItem12.Text = "Setting";
			this.menuItem12.Click += new System.EventHandler(this.toolButton8_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.Text = "About";
			this.menuItem11.Click += new System.EventHandler(this.toolButton9_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "-";
			// 
			// menuItem9
			// 
			this.menuItem9.Text = "Exit";
			this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
			// 
			// menuItem16
			// 
			this.menuItem16.Text = "-";
			// 
			// menuItem17
			// 
			this.menuItem17.Text = "Change log";
			this.menuItem17.Click += new System.EventHandler(this.menuItem17_Click);
			// 
			// toolButton2
			// 
			this.toolButton2.ButtonSizeType = this.currentToolBarSize;
			this.toolButton2.ClickMenu = null;
			this.toolButton2.ColorBack = System.Drawing.SystemColors.Control;
			this.toolButton2.Image = ((System.Drawing.Image)(resources.GetObject("2x"+this.toolButton1.ImageSize.ToString())));
			this.toolButton2.Location = new System.Drawing.Point(this.toolButton1.Location.X + this.toolButton1.Size.Width + 2, Screen.PrimaryScreen.WorkingArea.Height - ToolBarLocation - 1);
			this.toolButton2.Click += new System.EventHandler(this.toolButton2_Click);
			// 
			// toolButton3
			// 
			this.toolButton3.ButtonSizeType = this.currentToolBarSize;
			this.toolButton3.ClickMenu = null;
			this.toolButton3.ColorBack = System.Drawing.SystemColors.Control;
			this.toolButton3.Image = ((System.Drawing.Image)(resources.GetObject("3x"+this.toolButton1.ImageSize.ToString())));
			this.toolButton3.Location = new System.Drawing.Point(this.toolButton2.Location.X + this.toolButton2.Size.Width + 2, Screen.PrimaryScreen.WorkingArea.Height - ToolBarLocation - 1);
			this.toolButton3.Click += new System.EventHandler(this.toolButton3_Click);
			// 
			// toolButton4
			// 
			this.toolButton4.ButtonSizeType = this.currentToolBarSize;
			this.toolButton4.ClickMenu = null;
			this.toolButton4.ColorBack = System.Drawing.SystemColors.Control;
			this.toolButton4.Image = ((System.Drawing.Image)(resources.GetObject("4x"+this.toolButton1.ImageSize.ToString())));
			this.toolButton4.Location = new System.Drawing.Point(this.toolButton3.Location.X + this.toolButton3.Size.Width + 2, Screen.PrimaryScreen.WorkingArea.Height - ToolBarLocation - 1);
			this.toolButton4.Click += new System.EventHandler(this.toolButton4_Click);
			// 
			// toolButton5
			// 
			this.toolButton5.ButtonSizeType = this.currentToolBarSize;
			this.toolButton5.ClickMenu = null;
			this.toolButton5.ColorBack = System.Drawing.SystemColors.Control;
			this.toolButton5.Enabled = false;
			this.toolButton5.Image = ((System.Drawing.Image)(resources.GetObject("5x"+this.toolButton1.ImageSize.ToString())));
			this.toolButton5.Location = new System.Drawing.Point(this.toolButton4.Location.X + this.toolButton4.Size.Width + 2, Screen.PrimaryScreen.WorkingArea.Height - ToolBarLocation - 1);
			// 
			// toolButton6
			// 
			this.toolButton6.ButtonSizeType = this.currentToolBarSize;
			this.toolButton6.ClickMenu = null;
			this.toolButton6.ColorBack = System.Drawing.SystemColors.Control;
			this.toolButton6.Enabled = false;
			this.toolButton6.Image = ((System.Drawing.Image)(resources.GetObject("6x"+this.toolButton1.ImageSize.ToString())));
			this.toolButton6.Location = new System.Drawing.Point(this.toolButton5.Location.X + this.toolButton5.Size.Width + 2, Screen.PrimaryScreen.WorkingArea.Height - ToolBarLocation - 1);
			// 
			// toolButton7
			// 
			this.toolButton7.ButtonSizeType = this.currentToolBarSize;
			this.toolButton7.ClickMenu = null;
			this.toolButton7.ColorBack = System.Drawing.SystemColors.Control;
			this.toolButton7.Enabled = false;
			this.toolButton7.Image = ((System.Drawing.Image)(resources.GetObject("7x"+this.toolButton1.ImageSize.ToString())));
			this.toolButton7.Location = new System.Drawing.Point(this.toolButton6.Location.X + this.toolButton6.Size.Width + 2, Screen.PrimaryScreen.WorkingArea.Height - ToolBarLocation - 1);
			// 
			// toolButton8
			// 
			this.toolButton8.ButtonSizeType = this.currentToolBarSize;
			this.toolButton8.ClickMenu = null;
			this.toolButton8.ColorBack = System.Drawing.SystemColors.Control;
			this.toolButton8.Image = ((System.Drawing.Image)(resources.GetObject("8x"+this.toolButton1.ImageSize.ToString())));
			this.toolButton8.Location = new System.Drawing.Point(this.toolButton7.Location.X + this.toolButton7.Size.Width + 2, Screen.PrimaryScreen.WorkingArea.Height - ToolBarLocation - 1);
			this.toolButton8.Click += new System.EventHandler(this.toolButton8_Click);
			// 
			// toolButton9
			// 
			this.toolButton9.ButtonSizeType = this.currentToolBarSize;
			this.toolButton9.ClickMenu = null;
			this.toolButton9.ColorBack = System.Drawing.SystemColors.Control;
			this.toolButton9.Image = ((System.Drawing.Image)(resources.GetObject("9x"+this.toolButton1.ImageSize.ToString())));
			this.toolButton9.Location = new System.Drawing.Point(this.toolButton8.Location.X + this.toolButton8.Size.Width + 2, Screen.PrimaryScreen.WorkingArea.Height - ToolBarLocation - 1);
			this.toolButton9.Click += new System.EventHandler(this.toolButton9_Click);
			// 
			// toolButton10
			// 
			this.toolButton10.ButtonSizeType = this.currentToolBarSize;
			this.toolButton10.ClickMenu = null;
			this.toolButton10.ColorBack = System.Drawing.SystemColors.Control;
			this.toolButton10.Image = ((System.Drawing.Image)(resources.GetObject("10x"+this.toolButton1.ImageSize.ToString())));
			this.toolButton10.Location = new System.Drawing.Point(Screen.PrimaryScreen.WorkingArea.Width - 3 - CurrentToolBarSize, Screen.PrimaryScreen.WorkingArea.Height - ToolBarLocation - 1);
			this.toolButton10.Click += new System.EventHandler(this.toolButton10_Click);
			// 
			// PDCForm
			// 
			this.BackColor = Color.Gray;
			this.Controls.Add(this.toolButton10);
			this.Controls.Add(this.toolButton9);
			this.Controls.Add(this.toolButton8);
			this.Controls.Add(this.toolButton7);
			this.Controls.Add(this.toolButton6);
			this.Controls.Add(this.toolButton5);
			this.Controls.Add(this.toolButton4);
			this.Controls.Add(this.toolButton3);
			this.Controls.Add(this.toolButton2);
			this.Controls.Add(this.toolButton1);
			this.Controls.Add(this.tabs);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Location = new System.Drawing.Point(0, 0);
			this.Deactivate += new System.EventHandler(this.PDCForm_Deactivate);
			this.Closed += new System.EventHandler(this.PDCForm_Closed);
			this.Activated += new System.EventHandler(this.PDCForm_Activated);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;

		}
		#region Application Entry Point

		/// <summary>
		/// Also sets the splash fields, so it must run before Main starts the splash. Returns true
		/// only when the ini file forbids multiple instances and TApplication reports the GUID as
		/// already running.
		/// </summary>
		private static bool isRun()
		{
			string guid = "";
			bool allowMultipleInstances = true;

			using (TInifile inf = new TInifile(PDCForm.ini_filename))
			{
				guid = inf.ReadString("Application", "GUID", "");

				allowMultipleInstances = inf.ReadBool("Application", "AllowMultipleInstances", true);
				PDCForm.v_showsplashscreen = inf.ReadBool("Application", "ShowSplashScreen", true);

				try { PDCForm.v_splashscreen_style = (SplashScreen.ShowStyle)inf.ReadInteger("Application", "SplashScreenStyle", 1); }
				catch { }

				// On first launch a new GUID is written to the file, so later launches check
				// against the same id.
				if (guid == "")
				{
					Guid id = GuidEx.NewGuid();
					guid = id.ToString();
					inf.WriteString("Application", "GUID", guid);
				}
			}

			// When multiple instances are allowed, the && skips IsAlreadyRun entirely.
			return (!allowMultipleInstances && TApplication.IsAlreadyRun(guid, true));
		}

		private static void Main() 
		{
			// Another instance is running, so the app exits before any splash is shown.
			if (isRun()) return;

			try
			{
				if (PDCForm.v_showsplashscreen)
				{
					SplashScreen.Style = v_splashscreen_style;
					SplashScreen.Start();
					// Gives up the rest of the time slice before the form is built.
					System.Threading.Thread.Sleep(0);
				}

				// Blocks until the main form closes.
				Application.Run(new PDCForm());
			}
			catch(Exception ex)
			{
				// The splash is closed here too, because Load never runs if construction fails.
				SplashScreen.CloseSplash();
				// Reports any exception from form construction or from the message loop.
				TApplication.ErrorMessage(ex);
			}
		}
		#endregion
		/// <summary>
		/// On WinCE the window is already sized to the working area; only the desktop maximizes.
		/// </summary>
		private void Form1_Load(object sender, EventArgs e)
		{
			if (Environment.OSVersion.Platform != PlatformID.WinCE)
				WindowState = FormWindowState.Maximized;

			LoadSettings();
			// The splash closes once the form has loaded, since a display without a window
			// manager never activates the form.
			SplashScreen.CloseSplash();
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated (e);
			// The first activation of the form also closes the splash screen.
			SplashScreen.CloseSplash();
		}

		/// <summary>
		/// Opens one ini file and lets the favourite hubs tab write first, then the chat tab.
		/// LoadSettings reads in the same order.
		/// </summary>
		private void SaveSettings()
		{
			using (TInifile inf = new TInifile(PDCForm.ini_filename))
			{
				tab_favhubs.SaveSettings(inf);
				chat.SaveSettings(inf);
			}
		}

		private void LoadSettings()
		{
			using (TInifile inf = new TInifile(PDCForm.ini_filename))
			{
				tab_favhubs.LoadSettings(inf);
				chat.LoadSettings(inf);
			}
		}

		/// <summary>
		/// Truncates the measured size, so 52.7 by 13.4 becomes 52 by 13.
		/// </summary>
		internal Size GetSize(string text, Font font)
		{
			SizeF sizef = g.MeasureString(text, font);
			return new Size((int)Math.Floor(sizef.Width), (int)Math.Floor(sizef.Height));
		}

		#region TMessages

		private void PDCForm_Closed(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Prefixes the text with "#Error! " and shows the Stop icon.
		/// </summary>
		public void ShowError(string value)
		{
			MessageBox.Show("#Error! "+value, Text, MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
		}

		public void ShowAst(string value)
		{
			MessageBox.Show(value, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}

		public void ShowOk(string value)
		{
			// Shows only an OK button and no icon.
			MessageBox.Show(value, Text);
		}

		public void ShowInf(string value)
		{
			MessageBox.Show(value, Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
		}
		#endregion

		#region Events

		/// <summary>
		/// Closing the main form ends Application.Run and disposes the form, which saves settings.
		/// </summary>
		private void menuItem9_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// A missing file is reported to the user. Otherwise the file is shell-opened, and any
		/// failure to start it is ignored.
		/// </summary>
		private void menuItem17_Click(object sender, EventArgs e)
		{
			if (!System.IO.File.Exists(TApplication.ExePath + "ChangeLog.htm"))
			{
				this.ShowInf("ChangeLog file not found! - " + TApplication.ExePath + "ChangeLog.htm");
				return;
			}

			try
			{
				System.Diagnostics.ProcessStartInfo pi = new System.Diagnostics.ProcessStartInfo(TApplication.ExePath + "ChangeLog.htm", "");
				// Mono cannot shell-open a document on Unix; the desktop's opener does it there.
				if (Environment.OSVersion.Platform == PlatformID.Unix) pi = new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + TApplication.ExePath + "ChangeLog.htm\"");
				pi.UseShellExecute = true;
				pi.Verb = "open";
				System.Diagnostics.Process.Start(pi);
			}
			catch {}
		}

		/// <summary>
		/// Shows the on-screen keyboard; this button is enabled only on WinCE.
		/// </summary>
		private void toolButton10_Click(object sender, EventArgs e)
		{
			NativeMethods.ShowKeyBoard(true);
		}

		private void toolButton8_Click(object sender, EventArgs e)
		{
			SelectPage(tab_set.Page);
		}

		private void toolButton9_Click(object sender, EventArgs e)
		{
			About();
		}

		private void toolButton3_Click(object sender, EventArgs e)
		{
			Reconnect();
		}

		private void toolButton4_Click(object sender, EventArgs e)
		{
			SelectPage(tab_favhubs.Page);
		}

		private void toolButton2_Click(object sender, EventArgs e)
		{
			SelectPage(tab_qcon.Page);
		}

		#endregion

		#region Public
		/// <summary>
		/// A page not yet in tabs is appended and selected, and its new index is stored in Name.
		/// With pages 0 and 1 present, a third page gets Name "2". A page already present is
		/// selected by parsing its Name.
		/// </summary>
		internal void SelectPage(TabPage page)
		{
			if (!tabs.Controls.Contains(page))
			{
				tabs.Controls.Add(page);
				tabs.SelectedIndex = tabs.Controls.Count-1;
				page.Name = tabs.SelectedIndex.ToString();
			}
			else
				tabs.SelectedIndex = int.Parse(page.Name);
		}

		/// <summary>
		/// After removal, later pages keep Name equal to their index. Removing "1" from pages 0, 1
		/// and 2 renames "2" to "1". Removing the last page needs no renumbering.
		/// </summary>
		internal void RemovePage(TabPage page)
		{
			m = int.Parse(page.Name);
			if (m < tabs.Controls.Count - 1)
			{
				for (n=0; n < tabs.Controls.Count; n++)
				{
					k = int.Parse(tabs.Controls[n].Name);
					if (k > m)
						tabs.Controls[n].Name = (k-1).ToString();
				}
			}
			tabs.Controls.Remove(page);
		}


		/// <summary>
		/// Shows fixed credit text, with the form caption as the title.
		/// </summary>
		private void About()
		{
			TApplication.ShowInf
			(	"Author:\r\n" + 
				"    Ivan Petrov\r\n"+
				"\r\n"+
				"Copyright © Sample Studio 2004-2007\r\n" +
				"\r\n" +
				"http://www.vendor.example/\r\n"+
				"\r\n"+
				"mail: contact@vendor.example" ,
				Text
			);
		}

		/// <summary>
		/// Shows the chat page first. If client.Reconnect returns false, it connects to tab_qcon's
		/// last hub instead.
		/// </summary>
		private void Reconnect()
		{
			SelectPage(chat.Page);

			Application.DoEvents();

			if (!client.Reconnect())
				Connect(tab_qcon.lasthub);
		}

		/// <summary>
		/// An empty address does nothing. Otherwise the chat page is shown and titled with the
		/// address before the client connects.
		/// </summary>
		internal void Connect(string value)
		{
			if (value == "") return;

			SelectPage(chat.Page);
			chat.Text = value;
			// Handles pending messages so the page switch is processed before client.Connect runs.
			Application.DoEvents();
			client.Connect(value);
		}
		#endregion

		private void PDCForm_Activated(object sender, EventArgs e)
		{
		}

		private void PDCForm_Deactivate(object sender, EventArgs e)
		{
		}

		
		/// <summary>
		/// Looks for a tab captioned "&lt;nick&gt; - Online". An Offline caption does not match, so
		/// a message then opens a new tab. A message "hi" from bob is shown as "&lt;bob&gt; hi".
		/// </summary>
		private void cpri(string vUser, string vText)
		{
			PrivateTab PT;
			lock(tabs.Controls)
			{
				for (i=0;i < tabs.Controls.Count; i++)
				{
					if (tabs.Controls[i].Text == vUser + " - Online")
					{
						// A page's Name is its tab index, so the tab is found by its page.
						PT = null;
						foreach (PrivateTab p in privatemes) if (p.Page == tabs.Controls[i]) PT = p;
						// A null text, from the user menu, only shows the tab.
						if (vText == null) this.SelectPage(PT.Page);
						else
						{
							te.Text = "<" + vUser + "> " + vText;
							PT.OnChat(null, te);
						}
						return;
					}
				}
					
				PT = new PrivateTab(this);

				if (vText != null)
				{
					te.Text = "<" + vUser + "> " + vText;
					PT.OnChat(null, te);
				}
				PT.Text = vUser + " - Online";
				PT.userpm = vUser;
				PT.isoffline = false;
				// The list index is stored in Name first. SelectPage then finds the page detached,
				// attaches it and overwrites Name with its tab index.
				PT.Page.Name = privatemes.Add(PT).ToString();
				this.SelectPage(PT.Page);
			}
		}

		/// <summary>
		/// Off the UI thread, the call is marshalled synchronously with Invoke, and any exception
		/// it raises is discarded.
		/// </summary>
		internal void OnPrivate(object sender, PrivateEventArgs e)
		{
			if (tabs.InvokeRequired)
			{
				try
				{
					PrivateChange obj = new PrivateChange(cpri);
					tabs.Invoke(obj, new object[] { e.User, e.Text });
				}
				catch {}
			}
			else
			{
				cpri(e.User, e.Text);
			}
		}

		#region OnUserStateChange

		/// <summary>
		/// Only the first private tab with a matching nick has its caption and offline flag
		/// updated. It runs on the tabs' thread, where private tabs are added.
		/// </summary>
		private void OnUserStateChange(object sender, UserStateEventArgs e)
		{
			if (tabs.InvokeRequired)
			{
				// Re-enters this handler on the tabs' thread with the same arguments; the return
				// stops the body from also running here.
				tabs.Invoke(new UserStateEventHandler(OnUserStateChange), new object[] { sender, e });
				return;
			}
			// Only the OffLine and OnLine states change anything; any other state is ignored.
			if (e.State == UserState.OffLine)
			{
				foreach (PrivateTab pt in privatemes)
				{
					if (pt.userpm == e.User.Nick)
					{
						pt.Text = e.User.Nick + " - Offline";
						pt.isoffline = true;
						break;
					}
				}
			}
			else
			{
				if (e.State == UserState.OnLine)
				{
					foreach (PrivateTab pt in privatemes)
					{
						if (pt.userpm == e.User.Nick)
						{
							pt.Text = e.User.Nick + " - Online";
							pt.isoffline = false;
							break;
						}
					}
				}
			}
		}
		#endregion
	}
	#endregion
}
