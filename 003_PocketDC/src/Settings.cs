namespace DravoTix.PocketDC
{
	/// <summary>
	/// The settings the client reads at each login; tab_Settings fills them from config.ini.
	/// </summary>
	public class Settings
	{
		public MainSettings MainSettings = new MainSettings();
		public UserSettings UserSettings = new UserSettings();
	}

	public class MainSettings
	{
		/// <summary>
		/// Upload speed in MiBits/s, sent as the connection of $MyINFO.
		/// </summary>
		public string LanSpeed = "0.1";
		/// <summary>
		/// Show joins and parts in chat.
		/// </summary>
		public bool isShowComeBacks = false;
		/// <summary>
		/// Share sent in $MyINFO, in tenths of a GiB.
		/// </summary>
		public byte EmulateShare = 50;
		/// <summary>
		/// Ask every user's info once the user list has arrived.
		/// </summary>
		public bool AutoLoadUsersShare = true;
		public bool AutoScrollChat = true;
	}

	public class UserSettings
	{
		public string Nick = "Noname";
		public string Description = "";
		public string Email = "";
	}

	/// <summary>
	/// The hub being connected to; an empty Nick means UserSettings.Nick.
	/// </summary>
	public class HubSettings
	{
		public string Address = "";
		public string Nick = "";
		public string Password = "";
	}
}
