/*
 * Builds the chat tab for a private conversation with one user: a single-line input box and a Say
 * button above a read-only log, with a context menu to clear the log or close the tab. sendmes
 * sends typed text through form.client.MessagePM to userpm and echoes it into the log, but only
 * while isoffline is false. Incoming text arrives through OnChat, which may be called off the UI
 * thread, so it marshals to the UI thread before ctext appends a timestamped line. The Text setter
 * marshals the same way for the tab caption. Closing removes the object from form.privatemes and
 * its page from the form under a lock on form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PocketDC
{
	/// <summary>
	/// Summary description for PrivateTab.
	/// </summary>
	internal class PrivateTab
	{
        /// <summary>
        /// One string argument, so ctext and ctabtext can both be passed through Control.Invoke
        /// with the same delegate type.
        /// </summary>
        private delegate void ChatChange(string value);
        private PDCForm form;
        /// <summary>
        /// Nick of the remote user, used as the MessagePM target; it stays empty until set from
        /// outside this class.
        /// </summary>
        internal string userpm = "";
        private System.Windows.Forms.TabPage tabPage1 = new System.Windows.Forms.TabPage();
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox textBox1;
        public System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.ContextMenu contextMenu2;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        /// <summary>
        /// Starts true, so every send logs an error until outside code clears the flag.
        /// </summary>
        internal bool isoffline = true;

        public PrivateTab(PDCForm winform)
        {
            form = winform;
            tabPage1 = new TabPage();
            textBox1 = new TextBox();
            button1 = new Button();
            textBox2 = new TextBox();
            contextMenu2 = new ContextMenu();
            menuItem1 = new MenuItem();
            menuItem2 = new MenuItem();
            menuItem3 = new MenuItem();
            tabPage1.Controls.Add(textBox2);
            tabPage1.Controls.Add(button1);
            tabPage1.Controls.Add(textBox1);
            tabPage1.Location = new System.Drawing.Point(0, 0);
            // Height is the working area minus 24 and form.ToolBarLocation; for example, 320 high
            // with ToolBarLocation 26 gives 270.
            tabPage1.Size = new System.Drawing.Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height - 24 - form.ToolBarLocation);
            tabPage1.Text = "Chat";
            button1.Text = "Say";
            button1.Size = form.GetSize(button1.Text + "--", form.globalbfont);
            button1.Location = new Point(Screen.PrimaryScreen.WorkingArea.Width - button1.Size.Width - 2, 0);
            button1.Click += new EventHandler(button1_Click);
            button1.Font = form.globalfont;
            textBox1.Location = new Point(1, 0);
            // Input box runs from x=1 to 2 px left of the button; its height is the measured
            // height of form.tempa in the global font.
            textBox1.Size = new Size(button1.Location.X - 2, form.GetSize(form.tempa, form.globalfont).Height);
            // The handler named textBox2_KeyDown is attached to the input box, so Enter there
            // sends.
            textBox1.KeyDown += new KeyEventHandler(textBox2_KeyDown);
            textBox1.Font = form.globalfont;
            button1.Size = new Size(button1.Size.Width, textBox1.Size.Height);
            textBox2.Location = new Point(0, textBox1.Size.Height + 1);
            // A MaxLength of 0 lifts the default length limit, so the log can keep growing.
            textBox2.MaxLength = 0;
            textBox2.Multiline = true;
            textBox2.ReadOnly = true;
            textBox2.ScrollBars = ScrollBars.Both;
            textBox2.WordWrap = false;
            textBox2.ContextMenu = contextMenu2;
            textBox2.Font = form.globalfont;
            // Log fills the rest of the page below the input row, leaving 2 px at the bottom.
            textBox2.Size = new Size(tabPage1.Width, tabPage1.Height - textBox2.Location.Y - 2);
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                // On Windows CE with a working area wider than 320, the log is made 22 px shorter.
                if (Screen.PrimaryScreen.WorkingArea.Width > 320)
                    textBox2.Size = new Size(tabPage1.Width, textBox2.Size.Height - 22);
            }
            contextMenu2.MenuItems.Add(menuItem2);
            contextMenu2.MenuItems.Add(menuItem3);
            contextMenu2.MenuItems.Add(menuItem1);
            menuItem2.Text = "Clear chat";
            menuItem2.Click += new EventHandler(menuItem2_Click);
            menuItem3.Text = "-";
            menuItem1.Text = "Close";
            menuItem1.Click += new EventHandler(menuItem1_Click);
        }

        private void textBox2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                sendmes();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            sendmes();
        }

        private void sendmes()
        {
            // While offline nothing is sent and only an error line is logged.
            if (isoffline)
                ctext("Error! User is offline.");
            else
            {
                // Sends first, then echoes locally under the nick used on the hub.
                form.client.MessagePM(userpm, textBox1.Text);
                ctext("<" + form.client.Nick + "> " + textBox1.Text);
            }
            // Runs in both branches, so text typed while offline is discarded.
            textBox1.Text = "";
        }

        private void menuItem2_Click(object sender, EventArgs e)
        {
            textBox2.Text = "";
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            // Removal from the list and from the form happens under the same lock on form that
            // other code can take.
            lock (form)
            {
                form.privatemes.Remove(this);
                form.RemovePage(tabPage1);
            }
        }

        public void OnChat(object sender, DravoTix.TextEventArgs e)
        {
            // Tests textBox2 but invokes on tabPage1, which belongs to the same UI thread; any
            // exception from Invoke is swallowed, and the line is dropped.
            if (textBox2.InvokeRequired)
            {
                ChatChange c = new ChatChange(ctext);
                try
                {
                    tabPage1.Invoke(c, new object[] { e.Text });
                }
                catch { }
            }
            else
                ctext(e.Text);
        }

        private void ctext(string Text)
        {
            // Each line gets the local short time in brackets and ends with CRLF, which a
            // multiline TextBox needs for line breaks; the whole text is reassigned on each
            // append.
            textBox2.Text += "[" + DateTime.Now.ToShortTimeString() + "] " + Text + "\r\n";
            if (form.set.MainSettings.AutoScrollChat)
            {
                // Putting the caret at the end and scrolling to it shows the newest line, but only
                // when the AutoScrollChat setting is on.
                textBox2.Select(textBox2.Text.Length, 0);
                textBox2.ScrollToCaret();
            }
        }

        public TabPage Page
        {
            get
            {
                return tabPage1;
            }
        }

        private void ctabtext(string value)
        {
            tabPage1.Text = value;
        }

        public string Text
        {
            get
            {
                return tabPage1.Text;
            }
            // Off the UI thread the caption is set through form.Invoke, and failures are
            // swallowed.
            set
            {
                if (tabPage1.InvokeRequired)
                {
                    ChatChange c = new ChatChange(ctabtext);
                    try
                    {
                        form.Invoke(c, new object[] { value });
                    }
                    catch { }
                }
                else
                    ctabtext(value);
            }
        }
	}
}
