/*
 * Builds a Settings tab page for PDCForm and keeps its controls, an ini file and the form's shared
 * `set` object in step. The constructor lays the controls out top to bottom, taking each row's Y
 * from the bottom of the control above, and then calls Load. Load reads every value from the ini
 * file, using the current `form.set` values as defaults, and copies the resulting control state
 * back into `form.set`. Save writes the controls to the ini file and to `form.set`. The "Save"
 * button saves and removes the page, while "Cancel" only removes it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using DravoTix;

namespace PocketDC
{
	internal class tab_Settings
	{
		 private PDCForm form;
		 
		 private TabPage tabPage1 = new TabPage();
		 
		 private TextBox textBox2;
		 
		 private Label label2;
		 
		 private Label label1;
		 
		 private TextBox textBox1;
		 
		 private Button button1;
		 
		 private TextBox textBox3;
		 
		 private Label label3;
		 
		 private Button button2;
		
		 
		 private ComboBox comboBox1;
		 
		 private Label label4;
		 
		 private CheckBox checkBox1;
		 
		 private Label label5;
		
		 
		 private CheckBox checkBox3;
		 
		 private CheckBox checkBox4;
		 
		 private TrackBar trackBar1;
		 
		 private Label label6;
		
		 /// <summary>
		 /// Requires `form.tab_qcon` to exist already, because the page size and the button
		 /// positions are copied from it.
		 /// </summary>
		 public tab_Settings (PDCForm winform)
		 {
			 this.form = winform;
			 
			 tabPage1 = new TabPage();
			 button1 = new Button();
			 textBox1 = new TextBox();
			 label1 = new Label();
			 label2 = new Label();
			 textBox2 = new TextBox();
			 label3 = new Label();
			 textBox3 = new TextBox();
			 button2 = new Button();
			 label4 = new Label();
			 comboBox1 = new ComboBox();
			 checkBox1 = new CheckBox();
			 label5 = new Label();
			 checkBox3 = new CheckBox();
			 checkBox4 = new CheckBox();
			 trackBar1 = new TrackBar();
			 label6 = new Label();
			
			 tabPage1.Size = form.tab_qcon.Page.Size;
			
			 label1.Font = new Font ("Tahoma", 9, FontStyle.Bold);
			 label1.Location = new Point (7, 4);
			 label1.Text = "Nick:";
			 label1.Font = form.globalfont;
			 // The label width is measured from "Description_", the longest of the three labels,
			 // and label2 and label3 reuse it so the text boxes line up in one column.
			 label1.Size = form.GetSize ("Description_", form.globalfont);
			
			 // Text boxes start 20 px past the shared label width; textBox2 and textBox3 reuse
			 // this X and textBox1's size.
			 textBox1.Location = new Point (label1.Size.Width + 20, label1.Location.Y);
			 textBox1.Text = "Noname";
			 textBox1.Font = form.globalfont;
			 textBox1.Size = form.GetSize (form.tempb, form.globalfont);
			
			 label2.Font = new Font ("Tahoma", 9, FontStyle.Bold);
			 label2.Location = new Point (7, textBox1.Location.Y + textBox1.Size.Height + 3);
			 label2.Text = "Description:";
			 label2.Font = form.globalfont;
			 label2.Size = label1.Size;
			
			 textBox2.Location = new Point (label1.Size.Width + 20 , label2.Location.Y);
			 textBox2.Size = textBox1.Size;
			 textBox2.Font = form.globalfont;
			
			 label3.Font = new Font ("Tahoma", 9, FontStyle.Bold);
			 label3.Location = new Point (7, textBox2.Location.Y + textBox2.Size.Height + 3);
			 label3.Text = "E-Mail:";
			 label3.Font = form.globalfont;
			 label3.Size = label1.Size;
			
			 textBox3.Location = new Point (label1.Size.Width + 20, label3.Location.Y);
			 textBox3.Size = textBox1.Size;
			 textBox3.Font = form.globalfont;
			
			 label4.Font = new Font ("Tahoma", 9, FontStyle.Bold);
			 label4.Location = new Point (7, textBox3.Location.Y + textBox3.Size.Height + 3);
			 label4.Text = "Line speed (upload)";
			 label4.Font = form.globalfont;
			 label4.Size = form.GetSize ("Line_speed_(upload_", form.globalfont);
			
			 comboBox1.Items.Add("0.005");
			 comboBox1.Items.Add("0.01");
			 comboBox1.Items.Add("0.02");
			 comboBox1.Items.Add("0.05");
			 comboBox1.Items.Add("0.1");
			 comboBox1.Items.Add("0.2");
			 comboBox1.Items.Add("0.5");
			
			 comboBox1.Items.Add("1");
			 comboBox1.Items.Add("2");
			 comboBox1.Items.Add("5");
			 comboBox1.Items.Add("10");
			 comboBox1.Items.Add("20");
			 comboBox1.Items.Add("50");
			 comboBox1.Items.Add("100");
		
			 // Index 4 is "0.1", the default until Load replaces it with the stored value.
			 comboBox1.SelectedIndex = 4;
			 comboBox1.Location = new Point (label4.Size.Width + 9, label4.Location.Y);
			 comboBox1.Size = form.GetSize ("0.005-----", form.globalfont);
			 comboBox1.Font = form.globalfont;
			
			 // The unit label sits on the same row, 3 px right of the combo box.
			 label5.Location = new Point (comboBox1.Location.X + comboBox1.Size.Width + 3, label4.Location.Y);
			 label5.Text = "MiBits/s";
			 label5.Font = form.globalfont;
			 label5.Size = form.GetSize (label5.Text + "--", form.globalfont);
			
			 
			 checkBox1.Location = new Point (7, comboBox1.Location.Y + comboBox1.Size.Height + 10);
			 checkBox1.Text = "Show joins / parts in chat by default";
			 checkBox1.Font = form.globalfont;
			 // This padded width is reused by checkBox3 and checkBox4.
			 checkBox1.Size = form.GetSize ("Show_joins_/_parts_in_chat_by_default------", form.globalbfont);
			 
			 // X 100 is only provisional; this line is needed to fix label6's Y, and the label is
			 // moved beside the track bar once the bar's width is known.
			 label6.Location = new Point (100, checkBox1.Location.Y + checkBox1.Size.Height + 10);
			 label6.Text = "Emulate share = 5 GiB";
			 label6.Font = form.globalfont;
			 label6.Size = form.GetSize ("Emulate_share_=_10_GiB--", form.globalfont);
			
			 // The track bar sits 5 px above the label's Y and is 15 px taller than the label, so
			 // the two look centred on one row.
			 trackBar1.Location = new Point (0, label6.Location.Y - 5);
			 trackBar1.Maximum = 100;
			 // Slider units are tenths of a GiB, so the range 0–100 covers 0–10 GiB and 50 matches
			 // the hard-coded "5 GiB" label text; the handler is attached afterwards, so it does
			 // not fire for this value.
			 trackBar1.Value = 50;
			 
			 // The width is 41% of the page, capped at 200 px: for example, a 300 px page gives
			 // 123 px and a 600 px page gives 246, which is capped to 200.
			 trackBar1.Size = new Size ((int) (tabPage1.Size.Width*0.41), label6.Size.Height + 15);
			 if (trackBar1.Size.Width > 200) {
			 	trackBar1.Size = new Size(200, trackBar1.Size.Height);
			 }
			 trackBar1.TickStyle = TickStyle.None;
			 trackBar1.ValueChanged += new EventHandler (trackBar1_ValueChanged);
			 
			 // Places the label at the track bar's right edge.
			 label6.Location = new Point(trackBar1.Size.Width, label6.Location.Y);
			 
			 checkBox3.Location = new Point (7, label6.Location.Y + label6.Size.Height + 10);
			 checkBox3.Text = "Update users info on hub connected";
			 checkBox3.Checked = true;
			 checkBox3.Font = form.globalfont;
			 checkBox3.Size = checkBox1.Size;
			 
			 checkBox4.Location = new Point (7, checkBox3.Location.Y + checkBox3.Size.Height + 10);
			 checkBox4.Text = "Autoscroll text in Chat and Private";
			 checkBox4.Checked = true;
			 checkBox4.Font = form.globalfont;
			 checkBox4.Size = checkBox1.Size;
			 
			 button2.Text = "Save";
			 // The handlers are crossed: the "Save" button (button2) runs button1_Click and the
			 // "Cancel" button (button1) runs button2_Click.
			 button2.Click += new EventHandler (button1_Click);
			 button2.Font = form.globalbfont;
			 // The Save and Cancel buttons copy the size and position of tab_qcon's buttons, so
			 // they appear in the same place on both tabs.
			 button2.Size = form.tab_qcon.button2.Size;
			 button2.Location = form.tab_qcon.button2.Location;
			 
			 button1.Text = "Cancel";
			 button1.Click += new EventHandler (button2_Click);
			 button1.Font = form.globalbfont;
			 button1.Size = button2.Size;
			 button1.Location = form.tab_qcon.button1.Location;
			 
			 tabPage1.Controls.Add (checkBox4);
			 tabPage1.Controls.Add (checkBox3);
			 tabPage1.Controls.Add (label6);
			 tabPage1.Controls.Add (trackBar1);
			 tabPage1.Controls.Add (checkBox1);
			 tabPage1.Controls.Add (label5);
			 tabPage1.Controls.Add (comboBox1);
			 tabPage1.Controls.Add (label4);
			 tabPage1.Controls.Add (button2);
			 tabPage1.Controls.Add (textBox3);
			 tabPage1.Controls.Add (label3);
			 tabPage1.Controls.Add (textBox2);
			 tabPage1.Controls.Add (label2);
			 tabPage1.Controls.Add (label1);
			 tabPage1.Controls.Add (textBox1);
			 tabPage1.Controls.Add (button1);
			
			 tabPage1.Location = new Point(0, 0);
			 tabPage1.Text = "Settings";
			
			 Load();
		 }
		 
		 
		 /// <summary>
		 /// Each read falls back to the matching `form.set` value, so a missing key keeps the
		 /// current setting. Assigning trackBar1.Value here raises ValueChanged, which refreshes
		 /// label6.
		 /// </summary>
		 public void Load() {
		 	using (TInifile inifile = new TInifile (PDCForm.ini_filename)) {
		 		textBox1.Text = inifile.ReadString ("UserSettings", "Nick", form.set.UserSettings.Nick);
		 		textBox2.Text = inifile.ReadString ("UserSettings", "Description", form.set.UserSettings.Description);
		 		textBox3.Text = inifile.ReadString ("UserSettings", "Email", form.set.UserSettings.Email);
		 		comboBox1.SelectedItem = inifile.ReadString ("MainSettings", "LanSpeed", form.set.MainSettings.LanSpeed);
		 		checkBox1.Checked = inifile.ReadBool ("MainSettings", "isShowComeBacks", form.set.MainSettings.isShowComeBacks);
		 		// The stored value must lie in the track bar's range of 0–100, because TrackBar
		 		// throws for any Value outside Minimum..Maximum.
		 		trackBar1.Value = inifile.ReadByte ("MainSettings", "EmulateShare", form.set.MainSettings.EmulateShare);
		 		checkBox3.Checked = inifile.ReadBool ("MainSettings", "AutoLoadUsersShare", form.set.MainSettings.AutoLoadUsersShare);
		 		checkBox4.Checked = inifile.ReadBool ("MainSettings", "AutoScrollChat", form.set.MainSettings.AutoScrollChat);
		 	}
		 	
		    // Copies the controls back so that `form.set` holds exactly what the page now shows,
		    // including any values just taken from the ini file.
		    form.set.UserSettings.Nick = textBox1.Text;
		    form.set.UserSettings.Description = textBox2.Text;
		    form.set.UserSettings.Email = textBox3.Text;
		    // Takes the combo box's Text rather than its SelectedItem, and Save writes the same
		    // Text.
		    form.set.MainSettings.LanSpeed = comboBox1.Text;
		    form.set.MainSettings.isShowComeBacks = checkBox1.Checked;
		    form.set.MainSettings.EmulateShare = (byte) trackBar1.Value;
		    form.set.MainSettings.AutoLoadUsersShare = checkBox3.Checked;
		    form.set.MainSettings.AutoScrollChat = checkBox4.Checked;
		 }
		 
		 /// <summary>
		 /// Writes all eight settings under the same sections and keys that Load reads, then
		 /// mirrors them into `form.set`.
		 /// </summary>
		 public void Save() {
		 	using (TInifile inifile = new TInifile (PDCForm.ini_filename)) {
		 		inifile.WriteString ("UserSettings", "Nick", textBox1.Text);
		 		inifile.WriteString ("UserSettings", "Description", textBox2.Text);
		 		inifile.WriteString ("UserSettings", "Email", textBox3.Text);
		 		inifile.WriteString ("MainSettings", "LanSpeed", comboBox1.Text);
		 		inifile.WriteBool ("MainSettings", "isShowComeBacks", checkBox1.Checked);
		 		// Written as an integer but read back by Load with ReadByte; the 0–100 slider
		 		// range fits either.
		 		inifile.WriteInteger ("MainSettings", "EmulateShare", trackBar1.Value);
		 		inifile.WriteBool ("MainSettings", "AutoLoadUsersShare", checkBox3.Checked);
		 		inifile.WriteBool ("MainSettings", "AutoScrollChat", checkBox4.Checked);
		 	}
		 	
		 	form.set.UserSettings.Nick = textBox1.Text;
		    form.set.UserSettings.Description = textBox2.Text;
		    form.set.UserSettings.Email = textBox3.Text;
		    form.set.MainSettings.LanSpeed = comboBox1.Text;
		    form.set.MainSettings.isShowComeBacks = checkBox1.Checked;
		    form.set.MainSettings.EmulateShare = (byte) trackBar1.Value;
		    form.set.MainSettings.AutoLoadUsersShare = checkBox3.Checked;
		    form.set.MainSettings.AutoScrollChat = checkBox4.Checked;
		 }
		 
		 void trackBar1_ValueChanged(object sender, EventArgs e) {
		 	// Converts tenths to GiB with one decimal place; for example, a Value of 37 displays
		 	// "Emulate share = 3.7 GiB".
		 	label6.Text = "Emulate share = " + (((float) trackBar1.Value)/10.00).ToString("f1") + " GiB";
		 }
		 
		 /// <summary>
		 /// Runs when the "Save" button is clicked: it saves to the ini file and `form.set`, then
		 /// closes the tab through form.RemovePage.
		 /// </summary>
		 void button1_Click(object sender, EventArgs e) {
		 	Save();
		    form.set.UserSettings.Nick = textBox1.Text;
		    form.set.UserSettings.Description = textBox2.Text;
		    form.set.UserSettings.Email = textBox3.Text;
		    form.set.MainSettings.LanSpeed = comboBox1.Text;
		    form.set.MainSettings.isShowComeBacks = checkBox1.Checked;
		    form.RemovePage (tabPage1);
		 }
		 
		 /// <summary>
		 /// Runs when the "Cancel" button is clicked: it closes the tab without writing anything,
		 /// so the ini file and `form.set` keep their earlier values.
		 /// </summary>
		 void button2_Click(object sender, EventArgs e) {
		 	form.RemovePage (tabPage1);
		 }
		 
		 /// <summary>
		 /// Exposes the built page so the form can add it to or remove it from its tab control.
		 /// </summary>
		 public TabPage Page {
		 	get {
		 		return this.tabPage1;
		 	}
		 }

	}
}
