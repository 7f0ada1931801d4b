/*
 * Lays out five label-and-box pairs down the page, one per hub field, with Save and Cancel placed
 * where the quick-connect page has its buttons. Save passes the five texts to tab_favhubs.Add,
 * which adds the hub or updates the one with the same address. It then removes this page and shows
 * the favourites list. Cancel only removes the page. Both form.tab_qcon and form.tab_favhubs must
 * exist before this page is used.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PocketDC
{
	/// <summary>
	/// The add-favourite page: name, address, nick, password and description of a hub.
	/// </summary>
	internal class tab_addFavHub
	{
        private PDCForm form;
        private System.Windows.Forms.TabPage tabPage1 = new System.Windows.Forms.TabPage();
        private Label[] labels = new Label[5];
        private TextBox[] boxes = new TextBox[5];
        private Button button1;
        private Button button2;

        public tab_addFavHub(PDCForm winform)
        {
            form = winform;
            tabPage1 = new TabPage();
            button1 = new Button();
            button2 = new Button();
            tabPage1.Controls.Add(button2);
            tabPage1.Controls.Add(button1);
            tabPage1.Location = new System.Drawing.Point(0, 0);
            tabPage1.Size = form.tab_qcon.Page.Size;
            tabPage1.Text = "Add Favorite Hub";
            string[] captions = new string[] { "Hub Name:", "Hub Address:", "Nick on hub:", "Hub Password:", "Description:" };
            // Each box sits 1 pixel below its label and each label 7 pixels below the box above
            // it, as on the quick-connect page.
            int y = 22;
            for (int i = 0; i < captions.Length; i++)
            {
                labels[i] = new Label();
                labels[i].Font = new Font("Tahoma", 9, FontStyle.Bold);
                labels[i].Location = new Point(16, y);
                labels[i].Text = captions[i];
                // Every label is sized from the same text, so all labels share one width whatever
                // their caption.
                labels[i].Size = form.GetSize("Hub_Password:", labels[i].Font);
                boxes[i] = new TextBox();
                boxes[i].Font = form.globalfont;
                boxes[i].Location = new Point(49, y + labels[i].Size.Height + 1);
                // Boxes all get the size of the form's tempb text in the global font.
                boxes[i].Size = form.GetSize(form.tempb, form.globalfont);
                // With a label 14 pixels high and a box 21 high starting at y 22, the box sits at
                // 37 and the next label at 65.
                y = boxes[i].Location.Y + boxes[i].Size.Height + 7;
                tabPage1.Controls.Add(labels[i]);
                tabPage1.Controls.Add(boxes[i]);
            }
            // Index 3 is "Hub Password:", so it is masked.
            boxes[3].PasswordChar = '*';
            button2.Text = "Save";
            button2.Click += new EventHandler(button2_Click);
            button2.Font = form.globalbfont;
            button2.Size = form.tab_qcon.button2.Size;
            button2.Location = form.tab_qcon.button2.Location;
            button1.Text = "Cancel";
            button1.Click += new EventHandler(button1_Click);
            button1.Font = form.globalbfont;
            button1.Size = button2.Size;
            button1.Location = form.tab_qcon.button1.Location;
        }

        /// <summary>
        /// Saves the hub to the favourites and goes back to the list.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            // The boxes are in caption order: name, address, nick, password, description. The user
            // description is saved empty.
            form.tab_favhubs.Add(boxes[0].Text, boxes[1].Text, boxes[2].Text, boxes[3].Text, boxes[4].Text, "");
            form.RemovePage(tabPage1);
            form.SelectPage(form.tab_favhubs.Page);
        }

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
