using System;

namespace DravoTix.PocketDC
{
	public enum ConnectionState
	{
		None,
		Connecting,
		/// <summary>
		/// The hub has said $Hello to our nick.
		/// </summary>
		Active
	}

	/// <summary>
	/// A user who comes is one event for both LogIn and OnLine; OffLine is a user who left.
	/// </summary>
	public enum UserState
	{
		LogIn,
		Update,
		OffLine,
		OnLine = LogIn
	}

	/// <summary>
	/// Part: the user list was emptied. Full: the whole list has arrived.
	/// </summary>
	public enum UserList
	{
		Part,
		Full
	}

	public class ConnectionChangeEventArgs : EventArgs
	{
		public ConnectionState State;
	}

	public class UserStateEventArgs : EventArgs
	{
		public ExtendedUserInfo User;
		public UserState State;
	}

	public class UserListEventArgs : EventArgs
	{
		public UserList List;
	}

	/// <summary>
	/// A private message: the other user and the text (null opens the tab only).
	/// </summary>
	public class PrivateEventArgs : EventArgs
	{
		public string User;
		public string Text;

		public PrivateEventArgs()
		{
		}
	}

	public delegate void ConnectionChangeEventHandler(object sender, ConnectionChangeEventArgs e);
	public delegate void UserStateEventHandler(object sender, UserStateEventArgs e);
	public delegate void UserListEventHandler(object sender, UserListEventArgs e);
	public delegate void PrivateEventHandler(object sender, PrivateEventArgs e);
}
