/*
 * Builds the "Chat" tab page in code. It holds an input line with a Say button, a read-only chat
 * log, and a user list that is hidden until a checkbox swaps it in for the chat controls;
 * everything is sized from the screen working area and the host form's fonts. Typed lines go to
 * form.client, except that a line starting with "/fav" saves the current hub to favourites
 * instead. The client event handlers can arrive off the UI thread, so each one checks
 * InvokeRequired, marshals to a private worker through Invoke, and swallows any error from that
 * call. List rows are addressed by each user's Index, so the rows must stay in the same order as
 * the client's user list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DravoTix.PocketDC;
using DravoTix;
namespace PocketDC
{
	internal class tab_Chat
	{
		private System.Windows.Forms.TabPage tabPage1=new TabPage();
		private PDCForm form;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.ContextMenu contextMenu2;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.ListView pusers_list;
		private System.Windows.Forms.ColumnHeader pusers_columnHeader1;
		private System.Windows.Forms.ColumnHeader pusers_columnHeader3;
		private System.Windows.Forms.ColumnHeader pusers_columnHeader2;
		private System.Windows.Forms.ColumnHeader pusers_columnHeader4;
		private System.Windows.Forms.ColumnHeader pusers_columnHeader5;
		private System.Windows.Forms.ColumnHeader pusers_columnHeader6;
		private System.Windows.Forms.StatusBar pusers_st;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem u_menuItem1;
		private System.Windows.Forms.MenuItem u_menuItem2;
		private System.Windows.Forms.MenuItem u_menuItem3;
		private System.Windows.Forms.MenuItem u_menuItem4;
		private System.Windows.Forms.MenuItem u_menuItem5;
		private System.Windows.Forms.MenuItem u_menuItem6;

		public tab_Chat(PDCForm winform)
		{
			form=winform;
			
			tabPage1 = new TabPage();
			textBox1 = new TextBox();
			button1 = new Button();
			textBox2 = new TextBox();
			contextMenu2 = new ContextMenu();
			menuItem1 = new MenuItem();
			menuItem2 = new MenuItem();
			menuItem3 = new MenuItem();
			checkBox1 = new CheckBox();
			pusers_st = new StatusBar();
			pusers_list = new ListView();
			pusers_columnHeader1 = new ColumnHeader();
			pusers_columnHeader2 = new ColumnHeader();
			pusers_columnHeader3 = new ColumnHeader();
			pusers_columnHeader4 = new ColumnHeader();
			pusers_columnHeader5 = new ColumnHeader();
			pusers_columnHeader6 = new ColumnHeader();
			contextMenu1 = new ContextMenu();
			u_menuItem1 = new MenuItem();
			u_menuItem2 = new MenuItem();
			u_menuItem3 = new MenuItem();
			u_menuItem4 = new MenuItem();
			u_menuItem5 = new MenuItem();
			u_menuItem6 = new MenuItem();
			// 
			// tabPage1

			tabPage1.Controls.Add(textBox2);
			tabPage1.Controls.Add(button1);
			tabPage1.Controls.Add(textBox1);
			tabPage1.Controls.Add(pusers_list);
			tabPage1.Controls.Add(checkBox1);
			tabPage1.Controls.Add(pusers_st);
			tabPage1.Location = new Point(0, 0);
			// Page height is the working-area height less 24 and less form.ToolBarLocation; for
			// example, 320 - 24 - 26 gives 270.
			tabPage1.Size = new Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height-24-form.ToolBarLocation);
			tabPage1.Text = "Chat";
			// 
			// pusers_st
			// 
			pusers_st.Text="Users: 0";
			pusers_st.Font=form.globalfont;
			// 
			// checkBox1
			// 
			checkBox1.BackColor = SystemColors.Control;
			checkBox1.Text = "UserList";
			checkBox1.Font=form.globalfont;
			// The width is measured on the text plus "---" in the bold font, which leaves room for
			// the check box glyph, even though the control is drawn in globalfont.
			checkBox1.Size=form.GetSize(checkBox1.Text+"---",form.globalbfont);
			checkBox1.Location = new Point(tabPage1.Width-checkBox1.Size.Width, pusers_st.Location.Y+2);

			// On Windows CE, when the working area is wider than 320, the check box is raised 20
			// pixels; the same test shortens the log by 15 and the list by 16.
			if(Environment.OSVersion.Platform==System.PlatformID.WinCE)
			{
				Rectangle sc=Screen.PrimaryScreen.WorkingArea;
				if(sc.Width>320)
					checkBox1.Location = new Point(checkBox1.Location.X,checkBox1.Location.Y-20);
			}
			checkBox1.CheckStateChanged +=new EventHandler(checkBox1_CheckStateChanged);
			// 
			// button1
			// 
			button1.Text = "Say"; 
			button1.Size=form.GetSize(button1.Text+"--",form.globalbfont);
			// Right-aligned at the top with a 2-pixel margin; its height is matched to the input
			// box further down.
			button1.Location = new Point(Screen.PrimaryScreen.WorkingArea.Width-button1.Size.Width-2,0);
			button1.Click +=new EventHandler(button1_Click);
			button1.Font=form.globalfont;
			// 
			// textBox1
			// 
			textBox1.Location = new Point(1, 0);
			// The input box fills the space left of the button, and its height is measured from
			// the font on form.tempa.
			textBox1.Size = new Size(button1.Location.X-2, form.GetSize(form.tempa,form.globalfont).Height); 
			// Enter and the arrow-key history are handled through this handler, even though it is
			// attached to the input box.
			textBox1.KeyDown +=new KeyEventHandler(textBox2_KeyDown);
			textBox1.Font=form.globalfont;
			button1.Size=new Size(button1.Size.Width,textBox1.Size.Height);
			
			// 
			// textBox2
			// 
			textBox2.Location = new Point(0, textBox1.Size.Height+1); 
			textBox2.MaxLength = 0;
			textBox2.Multiline = true;
			textBox2.ReadOnly = true;
			textBox2.ScrollBars = ScrollBars.Both;
			textBox2.WordWrap = false;
			textBox2.ContextMenu = contextMenu2;
			textBox2.Font=form.globalfont;
		
			// The log runs from below the input line down to the status bar.
			textBox2.Size = new Size(tabPage1.Width, pusers_st.Location.Y-textBox1.Size.Height); 
			if(Environment.OSVersion.Platform==System.PlatformID.WinCE)
			{
				Rectangle sc=Screen.PrimaryScreen.WorkingArea;
				if(sc.Width>320)
					textBox2.Size = new Size(tabPage1.Width, textBox2.Size.Height-15);
			}




			// ChatMenu
			contextMenu2.MenuItems.Add(menuItem2);
			contextMenu2.MenuItems.Add(menuItem3);
			contextMenu2.MenuItems.Add(menuItem1);
			menuItem2.Text = "Clear chat";
			menuItem2.Click += new EventHandler(menuItem2_Click);
			menuItem3.Text = "-";
			menuItem1.Text = "Close";
			menuItem1.Click += new EventHandler(menuItem1_Click);
			// UserMenu
			contextMenu1.MenuItems.Add(u_menuItem1);
			contextMenu1.MenuItems.Add(u_menuItem2);
			contextMenu1.MenuItems.Add(u_menuItem3);
			contextMenu1.MenuItems.Add(u_menuItem4);
			contextMenu1.MenuItems.Add(u_menuItem5);
			contextMenu1.MenuItems.Add(u_menuItem6);
			u_menuItem1.Text = "Send private message";
			u_menuItem1.Click +=new EventHandler(u_menuItem1_Click);
			u_menuItem2.Text = "-";
			u_menuItem3.Text = "Update user info";
			u_menuItem3.Click +=new EventHandler(u_menuItem3_Click);
			u_menuItem4.Text = "Update all users info";
			u_menuItem4.Click +=new EventHandler(u_menuItem4_Click);
			u_menuItem5.Text = "-";
			u_menuItem6.Text = "Copy nick to chat's sendbox";
			u_menuItem6.Click+=new EventHandler(u_menuItem6_Click);
			// userlist
			pusers_list.BackColor=Color.Silver;
			pusers_list.Columns.Add(pusers_columnHeader1);
			pusers_list.Columns.Add(pusers_columnHeader2);
			pusers_list.Columns.Add(pusers_columnHeader3);
			pusers_list.Columns.Add(pusers_columnHeader4);
			pusers_list.Columns.Add(pusers_columnHeader5);
			pusers_list.Columns.Add(pusers_columnHeader6);
			pusers_list.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			pusers_list.Location = new Point(0, 0);
			pusers_list.Size = new Size(tabPage1.Width, pusers_st.Location.Y+1); 
			if(Environment.OSVersion.Platform==System.PlatformID.WinCE)
			{
				if(Screen.PrimaryScreen.WorkingArea.Width>320)
					pusers_list.Size = new Size(tabPage1.Width, pusers_list.Size.Height-16); 
			}
			pusers_list.View = View.Details;
			pusers_list.Font=form.globalfont;
			pusers_list.ContextMenu=contextMenu1;
			pusers_list.Visible=false;
			pusers_columnHeader2.Text = "Share";
			pusers_columnHeader2.TextAlign = HorizontalAlignment.Right;
			// Share gets twice the measured width of "Share--", and Nick takes the rest of the
			// page less 22; for example, 240 - 80 - 22 gives 138.
			pusers_columnHeader2.Width =form.GetSize("Share--",form.globalfont).Width*2;

			pusers_columnHeader1.Text = "Nick";
			pusers_columnHeader1.Width =tabPage1.Width-pusers_columnHeader2.Width-22;

			
			pusers_columnHeader3.Text = "Description";
			pusers_columnHeader3.Width = 220;
		
			pusers_columnHeader4.Text = "Tag";
			pusers_columnHeader4.Width = 170;
		
			pusers_columnHeader5.Text = "Connection";
			pusers_columnHeader5.Width = 80;
		
			pusers_columnHeader6.Text = "E-Mail";
			pusers_columnHeader6.Width = 150;

		}
		/// <summary>
		/// Checking the box hides the input line and the log and shows the user list; unchecking it
		/// reverses the swap.
		/// </summary>
		private void checkBox1_CheckStateChanged(object sender, System.EventArgs e)
		{
			lock (tabPage1)
			{
				if (checkBox1.Checked)
				{
					button1.Visible=false;
					textBox1.Visible=false;
					textBox2.Visible=false;
					pusers_list.Visible = true;
				}
				else
				{
					
					pusers_list.Visible = false;
					button1.Visible=true;
					textBox1.Visible=true;
					textBox2.Visible=true;
					
				}
			}
		}
		/// <summary>
		/// The input box keeps a small history. Down saves the current text in lastup and shows
		/// lastdown, which is the last sent line; Up brings lastup back. Example: after sending
		/// "hi" and typing "hel", Down shows "hi" and Up shows "hel" again. Any other key stores
		/// the text as it stood before the key takes effect.
		/// </summary>
		private void textBox2_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				sendmes();
				return;
			}
			if (e.KeyCode == Keys.Down)
			{lastup=textBox1.Text;
				textBox1.Text=lastdown;
				return;
			}
			if (e.KeyCode == Keys.Up)
			{
				textBox1.Text=lastup;
				return;
			}
			if(e.KeyCode != Keys.Up)
				lastup=textBox1.Text;
		}
		private void button1_Click(object sender, System.EventArgs e)
		{
			sendmes();
		}
		private void sendmes()
		{
			// The line is remembered for Down even when not connected; in that case the text also
			// stays in the box.
			lastdown=textBox1.Text;
			if(form.client.State == ConnectionState.Active)
			{
				// The check ignores case and matches any text that begins with those four
				// characters, such as "/favorite"; the length test keeps Substring from throwing
				// on shorter input. When Add returns true the "update info" message is shown,
				// otherwise "added".
				if(textBox1.Text.Length>3 && textBox1.Text.Substring(0,4).ToLower()=="/fav")
				{
					if(form.tab_favhubs.Add(form.client.HubName,form.client.HubSettings.Address,form.client.HubSettings.Nick,form.client.HubSettings.Password,form.client.HubTopic,"")==true)
					{
						Display("*** Favorite hub update info."+form.client.HubTopic);
						
					}
					else
						Display("*** Favorite hub added."+form.client.HubTopic);
					textBox1.Text="";
					return;
				}
				form.client.Message(textBox1.Text);
				textBox1.Text="";
			}
		}
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			textBox2.Text="";
		}
		/// <summary>
		/// Close disconnects the client and then removes this page from the form.
		/// </summary>
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			form.client.Disconnect();
			form.RemovePage(tabPage1);
		}
		public void OnChat(object sender, TextEventArgs e)
		{
			Display(e.Text);
		}
		
		public void HubTopicChange(object sender, TextEventArgs e)
		{
			Display("HubTopic - "+e.Text);
		}

		/// <summary>
		/// Callable from any thread; marshals to the UI thread when needed.
		/// </summary>
		internal void Display(string value)
		{
			if(textBox2.InvokeRequired)
			{
				ChatChange d=new ChatChange(ctext);
				try{tabPage1.Invoke(d,new object[]{value});}catch{}
			}
			else
				ctext(value);
		}
		private delegate void ChatChange(string value);
		private  void ctext(string Text)
		{
			// Each line is prefixed with the short time and appended by reassigning the whole
			// Text, so the cost of each append grows with the size of the log.
			textBox2.Text +="["+DateTime.Now.ToShortTimeString()+"] "+Text + "\r\n";
			// Auto-scroll moves the caret to the end and scrolls it into view.
			if(form.set.MainSettings.AutoScrollChat)
			{
				textBox2.Select(textBox2.Text.Length, 0);
				textBox2.ScrollToCaret();
			}
		}
		public void OnConnection(object sender, ConnectionChangeEventArgs e)
		{
			if(tabPage1.InvokeRequired)
			{
				ConnectionStateChange d=new ConnectionStateChange(ctabtext);
				try{tabPage1.Invoke(d,new object[]{e.State});}catch{}
			}
			else
				ctabtext(e.State);
		}
		private delegate void ConnectionStateChange(ConnectionState State);
		private  void ctabtext(ConnectionState State)
		{
			if(State==ConnectionState.Active)
			{
				tabPage1.Text=form.client.HubName;
				// Names longer than 15 characters are cut to 15 and followed by " ...".
				if(tabPage1.Text.Length>15) tabPage1.Text=tabPage1.Text.Substring(0,15) + " ...";
			}
			// On disconnect the tab shows lasthubname (the last value set through Text,
			// "Disconnected" at first) and the user list is emptied.
			if(State==ConnectionState.None)
			{
				try{
					tabPage1.Text = lasthubname;
					ClearUserList();
				}catch{}
			}
		}
		public System.Windows.Forms.TabPage Page{ get{return tabPage1;}}
		/// <summary>
		/// Used by the Text setter; it also records the value for the disconnect caption.
		/// </summary>
		private  void ctabtext(string value)
		{
			tabPage1.Text=value;
			lasthubname = value;
		}

	
		public string Text
		{
			get{return tabPage1.Text;}
			set
			{
				// Unlike the other handlers, this marshals through the form rather than through
				// tabPage1.
				if(tabPage1.InvokeRequired)
				{
					ChatChange d=new ChatChange(ctabtext);
					try{form.Invoke(d,new object[]{value});}catch{}
				}
				else
					ctabtext(value);
			}
		}
		private string lasthubname="Disconnected";
		private string lastdown="";
		private string lastup="";
		private void u_menuItem1_Click(object sender, System.EventArgs e)
		{
			if(pusers_list.SelectedIndices.Count==0)
			{
				form.ShowInf("Choose user first!");
				return;
			}
			// Only the first selected row is used, and its Text holds the nick.
			string user=pusers_list.Items[pusers_list.SelectedIndices[0]].Text;
			PrivateEventArgs e1 = new PrivateEventArgs();
			e1.User=user;
			// No message text is passed, only the user.
			e1.Text=null;
			form.OnPrivate(null,e1);
		}

		private void u_menuItem3_Click(object sender, System.EventArgs e)
		{
			if(pusers_list.SelectedIndices.Count==0)
			{
				form.ShowInf("Choose user first!");
				return;
			}
			string user=pusers_list.Items[pusers_list.SelectedIndices[0]].Text;
			form.client.UpdateInfo(user);
		}

		private void u_menuItem4_Click(object sender, System.EventArgs e)
		{
			form.client.UpdateAllInfo();
		}

		private void u_menuItem6_Click(object sender, System.EventArgs e)
		{
			if(pusers_list.SelectedIndices.Count==0)
			{
				form.ShowInf("Choose user first!");
				return;
			}
			string user=pusers_list.Items[pusers_list.SelectedIndices[0]].Text;
			textBox1.Text=user + " ";
		}
		string[] tmp=new string[6];
		
		//users
		private void ichan(string value)
		{
			pusers_st.Text=value;
		}

		internal void SaveSettings(TInifile ini)
		{
			ini.WriteInteger("UserList","columnHeader1.Width",pusers_columnHeader1.Width);
			ini.WriteInteger("UserList","columnHeader2.Width",pusers_columnHeader2.Width);
			ini.WriteInteger("UserList","columnHeader3.Width",pusers_columnHeader3.Width);
			ini.WriteInteger("UserList","columnHeader4.Width",pusers_columnHeader4.Width);
			ini.WriteInteger("UserList","columnHeader5.Width",pusers_columnHeader5.Width);
			ini.WriteInteger("UserList","columnHeader6.Width",pusers_columnHeader6.Width);
		}
		internal void LoadSettings(TInifile ini)
		{
			// Keys missing from the ini keep the widths set in the constructor.
			pusers_columnHeader1.Width=ini.ReadInteger("UserList","columnHeader1.Width",pusers_columnHeader1.Width);
			pusers_columnHeader2.Width=ini.ReadInteger("UserList","columnHeader2.Width",pusers_columnHeader2.Width);
			pusers_columnHeader3.Width=ini.ReadInteger("UserList","columnHeader3.Width",pusers_columnHeader3.Width);
			pusers_columnHeader4.Width=ini.ReadInteger("UserList","columnHeader4.Width",pusers_columnHeader4.Width);
			pusers_columnHeader5.Width=ini.ReadInteger("UserList","columnHeader5.Width",pusers_columnHeader5.Width);
			pusers_columnHeader6.Width=ini.ReadInteger("UserList","columnHeader6.Width",pusers_columnHeader6.Width);
		}
		private delegate void UserlistChange(UserList List); 
		private delegate void UserStateChange(ExtendedUserInfo User, UserState State); 
		private delegate void InfoChange(string value);
		private void ousc(ExtendedUserInfo User, UserState State)
		{
			if(State==UserState.Update)
			{
				// An Update whose Index is past the last row is dropped; for example, Index 5 on a
				// 5-row list is ignored.
				if(User.Index>pusers_list.Items.Count-1)  return;

				pusers_list.Items[User.Index].SubItems[1].Text=User.Share;
				pusers_list.Items[User.Index].SubItems[2].Text=User.Description;
				pusers_list.Items[User.Index].SubItems[3].Text=User.Tag;
				pusers_list.Items[User.Index].SubItems[4].Text=User.Connection;
				pusers_list.Items[User.Index].SubItems[5].Text=User.Email;
			}
			else
			if(State==UserState.LogIn)
			{
				// This one array is refilled for every LogIn before the new row is built, and the
				// row is added at the end.
				tmp[0]=User.Nick;
				tmp[1]=User.Share;
				tmp[2]=User.Description;
				tmp[3]=User.Tag;
				tmp[4]=User.Connection;
				tmp[5]=User.Email;
				pusers_list.Items.Add(new ListViewItem(tmp));
			}
			else
			{
				// Every state other than Update and LogIn removes the row at the user's Index.
				pusers_list.Items.RemoveAt(User.Index);
			}
		}
		public void OnUserStateChange(object sender, UserStateEventArgs e)
		{
			if(pusers_list.InvokeRequired)
			{
				UserStateChange d=new UserStateChange(ousc);
				try{tabPage1.Invoke(d,new object[]{e.User,e.State});}catch{}
			}
			else
				ousc(e.User,e.State);
			
			
			// After each user change the status bar shows "Users: N   Share: S", taken from the
			// client.
			if(pusers_st.InvokeRequired)
			{
				InfoChange d1=new InfoChange(ichan);
				try{tabPage1.Invoke(d1,new object[]{"Users: "+form.client.UsersList.Count+"   Share: "+form.client.HubShareCount});}catch{}
			}
			else
				ichan("Users: "+form.client.UsersList.Count+"   Share: "+form.client.HubShareCount);
		}
		/// <summary>
		/// BeginUpdate and EndUpdate hold off redraws while many rows change.
		/// </summary>
		private void olch(UserList List)
		{
			pusers_list.BeginUpdate();
			// Part empties the list. Any other value adds one nick-only row per client user
			// without clearing first; the other columns are filled in later by Update events.
			if(List==UserList.Part)
			{
				pusers_list.Items.Clear();
			}
			else
			{
	
				foreach(ExtendedUserInfo User in form.client.UsersList.ToArray(typeof(ExtendedUserInfo)))
				{
					pusers_list.Items.Add(new ListViewItem(
								new string[6]{User.Nick,"","","","",""}));
				}
			}
			pusers_list.EndUpdate();
		}
		public void OnUserListChange(object sender, UserListEventArgs e)
		{
			if(pusers_st.InvokeRequired)
			{
				UserlistChange d=new UserlistChange(olch);
				try{tabPage1.Invoke(d,new object[]{e.List});}catch{}
			}
			else
				olch(e.List);
				
				
			if(pusers_list.InvokeRequired)
			{
				InfoChange d1=new InfoChange(ichan);
				try{tabPage1.Invoke(d1,new object[]{"Users: "+form.client.UsersList.Count+"   Share: "+form.client.HubShareCount});}catch{}
			}
			else
				ichan("Users: "+form.client.UsersList.Count+"   Share: "+form.client.HubShareCount);
		}
		/// <summary>
		/// Runs on the calling thread; ctabtext reaches it on the UI thread.
		/// </summary>
		public void ClearUserList()
		{
			pusers_list.Items.Clear();
			pusers_st.Text="Users: 0";
		}
	}
}
