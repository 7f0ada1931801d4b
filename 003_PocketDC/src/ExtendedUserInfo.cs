namespace DravoTix.PocketDC
{
	/// <summary>
	/// One user of the hub, as the last $MyINFO told.
	/// </summary>
	public class ExtendedUserInfo
	{
		public string Nick = "";
		/// <summary>
		/// Share as text, such as "5.00 GiB".
		/// </summary>
		public string Share = "";
		public string Description = "";
		public string Tag = "";
		public string Connection = "";
		public string Email = "";
		/// <summary>
		/// Place in DClient.UsersList, which is also the user's row in the user list.
		/// </summary>
		public int Index;
		internal long ShareSize;
	}
}
