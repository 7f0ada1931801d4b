/*
 * Shows the saved hubs as a list page. The hubs ArrayList and the list view's items are kept in
 * the same order, so a selected row's index is also the index of its FavHub. Add keys hubs by
 * address and either appends a new one or updates the existing row. SaveSettings and LoadSettings
 * move the list to and from the [FavHubs] section of a TInifile. Connect copies the hub's nick and
 * password into the client's HubSettings before asking the form to connect. Sizes and positions
 * are taken from form.tab_qcon, so that page must exist before this one is built.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using DravoTix;

namespace PocketDC
{
	/// <summary>
	/// The Favorite Hubs page: the saved hubs, with Connect, Add and Remove.
	/// </summary>
	internal class tab_FavHubs
	{
        private class FavHub
        {
            public string Name, Address, Nick, Password, Description, UserDescription;
        }

        private PDCForm form;
        private System.Windows.Forms.TabPage tabPage1 = new System.Windows.Forms.TabPage();
        private ListView listView1;
        private Button button1;
        private Button button2;
        private Button button3;
        /// <summary>
        /// Parallel to listView1.Items: every change to one is made to the other at the same index.
        /// </summary>
        private ArrayList hubs = new ArrayList();

        public tab_FavHubs(PDCForm winform)
        {
            form = winform;
            tabPage1 = new TabPage();
            listView1 = new ListView();
            button1 = new Button();
            button2 = new Button();
            button3 = new Button();
            tabPage1.Controls.Add(button3);
            tabPage1.Controls.Add(button2);
            tabPage1.Controls.Add(button1);
            tabPage1.Controls.Add(listView1);
            tabPage1.Location = new System.Drawing.Point(0, 0);
            tabPage1.Size = form.tab_qcon.Page.Size;
            tabPage1.Text = "Favorite Hubs";
            listView1.Location = new Point(0, 0);
            // The list fills the width and stops 4 pixels above the quick-connect page's buttons.
            listView1.Size = new Size(tabPage1.Width, form.tab_qcon.button2.Location.Y - 4);
            listView1.View = View.Details;
            listView1.FullRowSelect = true;
            listView1.HideSelection = false;
            listView1.MultiSelect = false;
            listView1.Font = form.globalfont;
            listView1.Columns.Add("Name", 150, HorizontalAlignment.Left);
            listView1.Columns.Add("Address", 150, HorizontalAlignment.Left);
            listView1.Columns.Add("Nick", 80, HorizontalAlignment.Left);
            listView1.Columns.Add("Description", 220, HorizontalAlignment.Left);
            // Double-clicking a row does the same as Connect.
            listView1.DoubleClick += new EventHandler(button1_Click);
            // Connect and Remove stand where Connect and Cancel stand on the quick-connect page,
            // Add between them.
            button1.Text = "Connect";
            button1.Click += new EventHandler(button1_Click);
            button1.Font = form.globalbfont;
            button1.Size = form.tab_qcon.button2.Size;
            button1.Location = form.tab_qcon.button2.Location;
            button3.Text = "Remove";
            button3.Click += new EventHandler(button3_Click);
            button3.Font = form.globalbfont;
            button3.Size = button1.Size;
            button3.Location = form.tab_qcon.button1.Location;
            button2.Text = "Add";
            button2.Click += new EventHandler(button2_Click);
            button2.Font = form.globalbfont;
            button2.Size = button1.Size;
            // Add is centred between the other two; for Connect at x 160 and Remove at x 8, it
            // goes to x 84.
            button2.Location = new Point((button1.Location.X + button3.Location.X) / 2, button1.Location.Y);
        }

        /// <summary>
        /// Adds a hub, or updates the one with the same address; true when it was updated.
        /// </summary>
        public bool Add(string name, string address, string nick, string password, string description, string userdescription)
        {
            // The address is compared exactly and case-sensitively; an identical address updates
            // the existing hub instead of adding a second.
            int i = IndexOf(address);
            FavHub h = i < 0 ? new FavHub() : (FavHub)hubs[i];
            h.Name = name;
            h.Address = address;
            h.Nick = nick;
            h.Password = password;
            h.Description = description;
            h.UserDescription = userdescription;
            string[] row = new string[] { name, address, nick, description };
            if (i < 0)
            {
                hubs.Add(h);
                listView1.Items.Add(new ListViewItem(row));
                return false;
            }
            // The replaced item keeps its index, so the list stays parallel to hubs.
            listView1.Items[i] = new ListViewItem(row);
            return true;
        }

        private int IndexOf(string address)
        {
            for (int i = 0; i < hubs.Count; i++)
                if (((FavHub)hubs[i]).Address == address) return i;
            return -1;
        }

        /// <summary>
        /// Writes the hubs to [FavHubs] as Count and numbered keys, and drops the keys of hubs
        /// that were removed.
        /// </summary>
        internal void SaveSettings(TInifile ini)
        {
            ini.WriteInteger("FavHubs", "Count", hubs.Count);
            for (int i = 0; i < hubs.Count; i++)
            {
                FavHub h = (FavHub)hubs[i];
                ini.WriteString("FavHubs", "Name" + i, h.Name);
                ini.WriteString("FavHubs", "Address" + i, h.Address);
                ini.WriteString("FavHubs", "Nick" + i, h.Nick);
                ini.WriteString("FavHubs", "Password" + i, h.Password);
                ini.WriteString("FavHubs", "Description" + i, h.Description);
                ini.WriteString("FavHubs", "UserDescription" + i, h.UserDescription);
            }
            // Clears keys left by a longer earlier list. If five hubs were saved before and three
            // now, keys 3 and 4 are deleted. The loop stops at the first index with no Address
            // key.
            for (int i = hubs.Count; ini.IdentExists("FavHubs", "Address" + i); i++)
            {
                ini.DeleteKey("FavHubs", "Name" + i);
                ini.DeleteKey("FavHubs", "Address" + i);
                ini.DeleteKey("FavHubs", "Nick" + i);
                ini.DeleteKey("FavHubs", "Password" + i);
                ini.DeleteKey("FavHubs", "Description" + i);
                ini.DeleteKey("FavHubs", "UserDescription" + i);
            }
        }

        internal void LoadSettings(TInifile ini)
        {
            // Every entry goes through Add, so entries sharing an address merge into one and the
            // list may come out shorter than Count.
            int count = ini.ReadInteger("FavHubs", "Count", 0);
            for (int i = 0; i < count; i++)
            {
                Add(ini.ReadString("FavHubs", "Name" + i, ""), ini.ReadString("FavHubs", "Address" + i, ""),
                    ini.ReadString("FavHubs", "Nick" + i, ""), ini.ReadString("FavHubs", "Password" + i, ""),
                    ini.ReadString("FavHubs", "Description" + i, ""), ini.ReadString("FavHubs", "UserDescription" + i, ""));
            }
        }

        /// <summary>
        /// Connects to the chosen hub with its nick and password.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedIndices.Count == 0)
            {
                form.ShowInf("Choose hub first!");
                return;
            }
            // The selected row's index is also the hub's index in hubs.
            FavHub h = (FavHub)hubs[listView1.SelectedIndices[0]];
            // The nick is copied even when empty; the client then falls back to UserSettings.Nick
            // at connect.
            form.client.HubSettings.Nick = h.Nick;
            form.client.HubSettings.Password = h.Password;
            form.Connect(h.Address);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            form.SelectPage(form.tab_addfavhub.Page);
        }

        private void button3_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedIndices.Count == 0)
            {
                form.ShowInf("Choose hub first!");
                return;
            }
            int i = listView1.SelectedIndices[0];
            // Both collections lose the same index to stay parallel. The ini file changes only at
            // the next SaveSettings.
            hubs.RemoveAt(i);
            listView1.Items.RemoveAt(i);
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
