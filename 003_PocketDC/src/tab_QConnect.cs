/*
 * Builds the quick-connect tab: fields for hub address, nick and password stacked one under
 * another, with Connect and Cancel buttons near the bottom. The constructor lays out each control
 * from the position and size of the one above it, then calls Load to fill the address from the ini
 * file's Settings/LastQuickHub key. Connect, or Enter in the address box, calls Save, removes the
 * page and passes the address to form.Connect. Save writes the address back to the ini file and
 * copies the nick and password into form.client.HubSettings, so it has to run before Connect.
 * Cancel only removes the page.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PocketDC
{
	/// <summary>
	/// Summary description for tab_QConnect.
	/// </summary>
	internal class tab_QConnect
	{
        private PDCForm form;
        private System.Windows.Forms.TabPage tabPage1 = new System.Windows.Forms.TabPage();
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label label2;
        private Label label1;
        private TextBox textBox1;
        internal Button button2;
        internal Button button1;
        private TextBox textBox3;
        /// <summary>
        /// Default for the ini read in Load, which then updates it to the loaded address; it is
        /// empty on the first Load, so a missing key leaves the box blank.
        /// </summary>
        internal string lasthub = "";

        public tab_QConnect(PDCForm winform)
        {
            form = winform;
            tabPage1 = new TabPage();
            textBox1 = new TextBox();
            label1 = new Label();
            label2 = new Label();
            textBox2 = new TextBox();
            label3 = new Label();
            textBox3 = new TextBox();
            button1 = new Button();
            button2 = new Button();
            tabPage1.Controls.Add(button2);
            tabPage1.Controls.Add(button1);
            tabPage1.Controls.Add(textBox3);
            tabPage1.Controls.Add(label3);
            tabPage1.Controls.Add(textBox2);
            tabPage1.Controls.Add(label2);
            tabPage1.Controls.Add(label1);
            tabPage1.Controls.Add(textBox1);
            tabPage1.Location = new System.Drawing.Point(0, 0);
            tabPage1.Size = new System.Drawing.Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height - 24 - form.ToolBarLocation);
            tabPage1.Text = "Quick Connect";
            label1.Font = new Font("Tahoma", 9, FontStyle.Bold);
            label1.Location = new Point(16, 22);
            label1.Text = "Hub Address:";
            // Label size is measured from the text with an underscore in place of the space.
            label1.Size = form.GetSize("Hub_Address:", label1.Font);
            // Each box sits at x=49, 1 px below its label, and each following label sits 7 px
            // below the box above it, so a change in height shifts every control below.
            textBox1.Location = new System.Drawing.Point(49, label1.Location.Y + label1.Size.Height + 1);
            textBox1.KeyDown += new KeyEventHandler(textBox1_KeyDown);
            textBox1.Font = form.globalfont;
            // Size is the measured size of form.tempb; the nick and password boxes copy it.
            textBox1.Size = form.GetSize(form.tempb, form.globalfont);
            label2.Font = label1.Font;
            label2.Location = new Point(16, textBox1.Location.Y + textBox1.Size.Height + 7);
            label2.Text = "Nick on hub:";
            label2.Size = form.GetSize("Hub_Password:", label2.Font);
            textBox2.Location = new System.Drawing.Point(49, label2.Location.Y + label1.Size.Height + 1);
            textBox2.Font = form.globalfont;
            textBox2.Size = textBox1.Size;
            label3.Font = label1.Font;
            label3.Location = new Point(16, textBox2.Location.Y + textBox2.Size.Height + 7);
            label3.Text = "Hub Password:";
            label3.Size = form.GetSize("Hub_Password:", label3.Font);
            textBox3.Location = new System.Drawing.Point(49, label3.Location.Y + label3.Size.Height + 1);
            textBox3.Font = form.globalfont;
            textBox3.Size = textBox1.Size;
            // Masks the password as it is typed.
            textBox3.PasswordChar = '*';
            button2.Text = "Connect";
            button2.Click += new EventHandler(button2_Click);
            button2.Font = form.globalbfont;
            // Measured with form.globalbfont2 plus two dashes of padding; Cancel copies this size
            // so both buttons match.
            button2.Size = form.GetSize(button2.Text + "--", form.globalbfont2);
            // Placed two button heights plus 2 px above the page bottom; for example, a 270-high
            // page and a 20-high button give y=228.
            button2.Location = new Point(7, tabPage1.Size.Height - button2.Height * 2 - 2);
            button1.Text = "Cancel";
            button1.Click += new EventHandler(button1_Click);
            button1.Font = form.globalbfont;
            button1.Size = button2.Size;
            // Right-aligned 7 px from the page edge, on the same row as Connect.
            button1.Location = new Point(tabPage1.Size.Width - button1.Width - 7, button2.Location.Y);
            // Loads at construction, so the box shows the last address as soon as the tab appears.
            Load();
        }

        public void Load()
        {
            // using disposes the ini object once the read finishes.
            using (DravoTix.TInifile ini = new DravoTix.TInifile(PDCForm.ini_filename))
            {
                textBox1.Text = ini.ReadString("Settings", "LastQuickHub", lasthub);
            }
            lasthub = textBox1.Text;
        }

        public void Save()
        {
            using (DravoTix.TInifile ini = new DravoTix.TInifile(PDCForm.ini_filename))
            {
                ini.WriteString("Settings", "LastQuickHub", textBox1.Text);
            }
            // Nick and password are not written to the ini file, only to the client's hub
            // settings.
            form.client.HubSettings.Nick = textBox2.Text;
            form.client.HubSettings.Password = textBox3.Text;
        }

        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Save runs first, so the address is stored and the client has the new nick and
                // password before Connect starts.
                Save();
                form.RemovePage(tabPage1);
                form.Connect(textBox1.Text);
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Save();
            form.RemovePage(tabPage1);
            form.Connect(textBox1.Text);
        }

        /// <summary>
        /// Cancel does not save, so typed values are lost.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            form.RemovePage(tabPage1);
        }
        public TabPage Page
        {
            get
            {
                return tabPage1;
            }
        }
	}
}
