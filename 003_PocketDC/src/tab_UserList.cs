/*
 * Builds a tab page holding a details-view user list and a status bar, and keeps both in step with
 * the client's user events. The constructor creates the controls and the context menu and sizes
 * them from the screen working area and the form's font. OnUserStateChange and OnUserListChange
 * may run off the UI thread, so each passes its work to the page with Invoke, changes the rows,
 * then rewrites the status bar from form.client's user count and hub share. The menu handlers act
 * on the first selected row's nick or on the client as a whole.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DravoTix.PocketDC;


namespace PocketDC
{
	//Class for UserList tab
	//--------------------------
	internal class tab_UserList
	{
		//U must enter PDCForm object to this class too
		private PDCForm form;

		//Here is tab_UserList
		//-------------------
		public tab_UserList(PDCForm winform)
		{
			// The form is stored first because the sizing below reads its globalfont,
			// ToolBarLocation and GetSize.
			form=winform;
			tabPage1=new TabPage();
			pusers_st=new StatusBar();
			pusers_list=new ListView();
			pusers_columnHeader1=new ColumnHeader();
			pusers_columnHeader2=new ColumnHeader();
			pusers_columnHeader3=new ColumnHeader();
			pusers_columnHeader4=new ColumnHeader();
			pusers_columnHeader5=new ColumnHeader();
			pusers_columnHeader6=new ColumnHeader();

			contextMenu1=new ContextMenu();
			menuItem1=new MenuItem();
			menuItem2=new MenuItem();
			menuItem3=new MenuItem();
			menuItem4=new MenuItem();
			menuItem5=new MenuItem();
			menuItem6=new MenuItem();

			contextMenu1.MenuItems.Add(menuItem1);
			contextMenu1.MenuItems.Add(menuItem2);
			contextMenu1.MenuItems.Add(menuItem3);
			contextMenu1.MenuItems.Add(menuItem4);

			menuItem1.Text="Send private message";
			menuItem1.Click+=new EventHandler(menuItem1_Click);

			// The text "-" makes this item a separator line between the messaging entry and the
			// update entries.
			menuItem2.Text="-";

			menuItem3.Text="Update user info";
			menuItem3.Click+=new EventHandler(menuItem3_Click);

			menuItem4.Text="Update all users info";
			menuItem4.Click+=new EventHandler(menuItem4_Click);

			menuItem5.Text="-";

			menuItem6.Text="Copy nick to chat's sendbox";
			menuItem6.Click+=new EventHandler(menuItem6_Click);

			//pusers
			tabPage1.Controls.Add(pusers_list);
			tabPage1.Controls.Add(pusers_st);
			tabPage1.Location=new Point(0,0);
			// Height leaves room for a 24 pixel strip plus the form's toolbar offset; with a 240
			// pixel high working area and ToolBarLocation 0 the page is 216 pixels high.
			tabPage1.Size=new Size(Screen.PrimaryScreen.WorkingArea.Width,Screen.PrimaryScreen.WorkingArea.Height-24-form.ToolBarLocation);
			tabPage1.Text="UserList";

			pusers_st.Text="Users: 0";
			pusers_st.Font=form.globalfont;
			// Status bar height is one line of the global font plus 4 pixels, so a "T" that
			// measures 13 pixels gives a 17 pixel bar.
			pusers_st.Size=new Size(tabPage1.Width,form.GetSize("T",form.globalfont).Height+4);

			pusers_list.BackColor=Color.Silver;
			pusers_list.Columns.Add(pusers_columnHeader1);
			pusers_list.Columns.Add(pusers_columnHeader2);
			pusers_list.Columns.Add(pusers_columnHeader3);
			pusers_list.Columns.Add(pusers_columnHeader4);
			pusers_list.Columns.Add(pusers_columnHeader5);
			pusers_list.Columns.Add(pusers_columnHeader6);
			pusers_list.HeaderStyle=ColumnHeaderStyle.Nonclickable;
			pusers_list.Location=new Point(0,0);
			// The list ends where the status bar's Y position begins, so the two do not overlap.
			pusers_list.Size=new Size(tabPage1.Width,pusers_st.Location.Y);
			if(System.Environment.OSVersion.Platform==PlatformID.WinCE) 
			{
				// On Windows CE screens wider than 320 pixels the list is cut by a further 16
				// pixels.
				if(Screen.PrimaryScreen.WorkingArea.Width>320)
				{
					pusers_list.Size=new Size(tabPage1.Width,pusers_list.Size.Height-16);
				}				
			}
			pusers_list.View=View.Details;
			pusers_list.Font=form.globalfont;
			pusers_list.ContextMenu=contextMenu1;

			pusers_columnHeader2.Text="Share";
			pusers_columnHeader2.TextAlign=HorizontalAlignment.Right;
			// The Share column is twice the width of the text "Share--" in the global font, so 40
			// pixels of text give an 80 pixel column.
			pusers_columnHeader2.Width=form.GetSize("Share--",form.globalfont).Width*2;
			pusers_columnHeader1.Text="Nick";
			// Nick takes the rest of the page width less 22 pixels; a 240 pixel page with an 80
			// pixel Share column gives 240-80-22 = 138.
			pusers_columnHeader1.Width=tabPage1.Width-pusers_columnHeader2.Width-22;
			pusers_columnHeader3.Text="Description";
			// The remaining columns use fixed pixel widths whatever the screen size.
			pusers_columnHeader3.Width=220;
			pusers_columnHeader4.Text="Tag";
			pusers_columnHeader4.Width=170;
			pusers_columnHeader5.Text="Connection";
			pusers_columnHeader5.Width=80;
			pusers_columnHeader6.Text="E-Mail";
			pusers_columnHeader6.Width=150;
		}
		//
		//-------------------

		//Used object
		//------------
		private TabPage tabPage1=new TabPage();
		private ListView pusers_list;
		private ColumnHeader pusers_columnHeader1;
		private ColumnHeader pusers_columnHeader3;
		private ColumnHeader pusers_columnHeader2;
		private ColumnHeader pusers_columnHeader4;
		private ColumnHeader pusers_columnHeader5;
		private ColumnHeader pusers_columnHeader6;
		private StatusBar pusers_st;
		/// <summary>
		/// Six slots, one per column in header order, filled anew for each LogIn row.
		/// </summary>
		private string[] tmp=new string[6];
		//
		//------------

		private ContextMenu contextMenu1;
		private MenuItem menuItem1;
		private MenuItem menuItem2;
		private MenuItem menuItem3;
		private MenuItem menuItem4;
		private MenuItem menuItem5;
		private MenuItem menuItem6;

		/// <summary>
		/// Reads the nick of the first selected row and calls the form's OnPrivate with a null
		/// sender and null Text.
		/// </summary>
		private void menuItem1_Click(object sender, EventArgs e)
		{
			if(pusers_list.SelectedIndices.Count==0)
			{
				form.ShowAst("Choose user first!");
				return;
			}

			string nick=pusers_list.Items[pusers_list.SelectedIndices[0]].Text;

			PrivateEventArgs tmpargs=new PrivateEventArgs();
			tmpargs.User=nick;
			tmpargs.Text=null;

			form.OnPrivate(null,tmpargs);
		}

		/// <summary>
		/// Asks the client to refresh the info of the first selected nick; the row changes later
		/// through an Update state event.
		/// </summary>
		private void menuItem3_Click(object sender, EventArgs e)
		{
			if(pusers_list.SelectedIndices.Count==0)
			{
				form.ShowAst("Choose user first!");
				return;
			}
			string nick=pusers_list.Items[pusers_list.SelectedIndices[0]].Text;

			form.client.UpdateInfo(nick);
		}
		/// <summary>
		/// Needs no selection, because the client refreshes every user.
		/// </summary>
		private void menuItem4_Click(object sender, EventArgs e)
		{
			form.client.UpdateAllInfo();
		}
		/// <summary>
		/// Builds the first selected nick followed by a space.
		/// </summary>
		private void menuItem6_Click(object sender, EventArgs e)
		{
			if(pusers_list.SelectedIndices.Count==0)
			{
				form.ShowAst("Choose user first!");
				return;
			}
			string nick=pusers_list.Items[pusers_list.SelectedIndices[0]].Text;

			nick=nick+" ";
		}
		
		//Delegates for invoker
		private delegate void InfoChange(string value);
		/// <summary>
		/// These signatures match ichan, ousc and olch, so those methods can be passed to
		/// Control.Invoke.
		/// </summary>
		private delegate void UserStateChange(ExtendedUserInfo User, UserState State);
		private delegate void UserlistChange(UserList List);

		//Internal Private and Public functions
		//-------------------
		//Another leaf for invokers
		private void ichan(string value)
		{
			// Status bar text is replaced whole, so every caller must pass the complete string.
			pusers_st.Text=value;
		}

		//User state change
		private void ousc(ExtendedUserInfo User, UserState State)
		{
			// Update rewrites columns 1 to 5 and leaves the nick in column 0 as it is.
			if(State==UserState.Update)
			{
				// ListView rows are addressed by User.Index, so row order must match the client's
				// user indices; a LogIn appends at the end, and any removal shifts every later row
				// down by one.
				pusers_list.Items[User.Index].SubItems[1].Text=User.Share;
				pusers_list.Items[User.Index].SubItems[2].Text=User.Description;
				pusers_list.Items[User.Index].SubItems[3].Text=User.Tag;
				pusers_list.Items[User.Index].SubItems[4].Text=User.Connection;
				pusers_list.Items[User.Index].SubItems[5].Text=User.Email;
			}
			else if (State==UserState.LogIn)
			{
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
				// Any state other than Update or LogIn is treated as a leave and removes the
				// row at User.Index.
				pusers_list.Items.RemoveAt(User.Index);
			}
		}

		/// <summary>
		/// Called with a single user's change: the row is changed first, then the counts are read
		/// from the client, so the status bar shows the totals after the change.
		/// </summary>
		public void OnUserStateChange(object sender, UserStateEventArgs e)
		{
			if(pusers_list.InvokeRequired)
			{
				UserStateChange stateinvoker=new UserStateChange(ousc);
				try
				{
					// Invoke waits until ousc has run on the page's thread; if it throws, the
					// exception is dropped and the status update still follows.
					tabPage1.Invoke(stateinvoker,new object[] {e.User,e.State});
				}
				catch{}
			}
			else
			{
				ousc(e.User,e.State);
			}

			//This command for updating user count and hub size
			if(pusers_st.InvokeRequired)
			{
				InfoChange infoinvoker=new InfoChange(ichan);
				try
				{
					// With 12 users the text begins "Users: 12   Share: " followed by the client's
					// HubShareCount.
					tabPage1.Invoke(infoinvoker,new object[] {"Users: "+form.client.UsersList.Count+"   Share: "+form.client.HubShareCount});
				}
				catch{}
			}
			else
			{
				ichan("Users: "+form.client.UsersList.Count+"   Share: "+form.client.HubShareCount);
			}
		}

		//Userlist change
		private void olch(UserList List)
		{
			// BeginUpdate and EndUpdate stop redrawing while many rows are added or cleared, so
			// the list repaints once at the end.
			pusers_list.BeginUpdate();
			if(List==UserList.Part)
			{
				pusers_list.Items.Clear();
			}
			else
			{
				// The rows are added after the existing ones without clearing first, so a reload
				// that does not follow a Part event would give duplicate rows.
				ExtendedUserInfo[] tmp=(ExtendedUserInfo[])form.client.UsersList.ToArray(typeof(ExtendedUserInfo));
				foreach(ExtendedUserInfo user in tmp)
				{
					// A full reload adds only the nick and leaves the other five columns empty, so
					// each row keeps six subitems and later Update changes can write
					// SubItems[1..5].
					pusers_list.Items.Add(new ListViewItem(new string[] {user.Nick,"","","","",""}));
				}
			}
			pusers_list.EndUpdate();
		}

		/// <summary>
		/// Called for whole-list events; a Part empties the rows and any other value reloads every
		/// nick from form.client.UsersList.
		/// </summary>
		public void OnUserListChange(object sender, UserListEventArgs e)
		{
			if(pusers_st.InvokeRequired)
			{
				UserlistChange infoinvoker=new UserlistChange(olch);
				try
				{
					tabPage1.Invoke(infoinvoker,new object[] {e.List});
				}
				catch{}
			}
			else
			{
				olch(e.List);
			}

			//This command for updating user count and hub size
			if(pusers_list.InvokeRequired)
			{
				InfoChange infoinvoker=new InfoChange(ichan);
				try
				{
					tabPage1.Invoke(infoinvoker,new object[] {"Users: "+form.client.UsersList.Count+"   Share: "+form.client.HubShareCount});
				}
				catch{}
			}
			else
			{
				ichan("Users: "+form.client.UsersList.Count+"   Share: "+form.client.HubShareCount);
			}
		}

		//Clear all information
		public void Clear()
		{
			// Resets the status bar to "Users: 0" without the share part that the event handlers
			// add.
			pusers_list.Items.Clear();
			pusers_st.Text="Users: 0";
		}
		//
		//-------------------

		//TabPage
		//---------
		public TabPage Page
		{
			get
			{
				// The same page carries both the list and the status bar, so placing it shows the
				// whole tab.
				return tabPage1;
			}
		}
		//
		//---------
	}
}
