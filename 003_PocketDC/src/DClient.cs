/*
 * Speaks a text hub protocol over TCP, where each command ends with '|'. Connect starts a
 * background thread that first joins the previous connection's thread, then connects, and then
 * stays in Read. Read splits the incoming bytes at '|' and hands each command to Command. Command
 * updates the hub name, the topic and the shared UsersList, and raises the client's events on that
 * thread. Login goes $Lock → $Key + $ValidateNick → optional $GetPass/$MyPass → $Hello for our
 * nick, which makes the state Active and sends $Version, $GetNickList and our $MyINFO. When the
 * connection ends, the same thread empties the users, raises a Part list event and sets the state
 * back to None.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DravoTix;

namespace DravoTix.PocketDC
{
	/// <summary>
	/// Client of a text-protocol hub. It connects and reads on a thread of its own and raises its
	/// events there, so the pages marshal them to the window's thread.
	/// </summary>
	public class DClient
	{
		public const string AppName = "PocketDC";
		public const string AppVersion = "1.0";
		public static readonly string FullAppName = AppName + " " + AppVersion;
		/// <summary>
		/// Used when the address has no port part, and passed as the fallback when the port text
		/// does not parse.
		/// </summary>
		private const int DefaultPort = 411;

		/// <summary>
		/// Run reads Nick from here at each connect, and a $GetPass reply sends Password from here,
		/// so changes take effect on the next connect or prompt.
		/// </summary>
		public HubSettings HubSettings = new HubSettings();
		/// <summary>
		/// ExtendedUserInfo of every user, in order of arrival.
		/// </summary>
		public ArrayList UsersList = ArrayList.Synchronized(new ArrayList());

		public event TextEventHandler DisplayChange;
		public event TextEventHandler HubTopicChange;
		public event ConnectionChangeEventHandler ConnectionChange;
		public event UserStateEventHandler UserStateChange;
		public event UserListEventHandler UserListChange;
		public event PrivateEventHandler PrivateChange;

		private Settings set;
		private Encoding enc;
		private ConnectionState state = ConnectionState.None;
		private string hubname = "";
		private string hubtopic = "";
		private string mynick = "";
		/// <summary>
		/// Written by the reading thread and read from other threads by Disconnect and Send. Both
		/// copy it to a local first, so a null set in between cannot break the check-then-use.
		/// </summary>
		private TcpClient sock;
		private Thread thread;
		/// <summary>
		/// Keeps two threads' writes from interleaving inside one command on the stream.
		/// </summary>
		private object sendlock = new object();

		public DClient(Settings settings)
		{
			set = settings;
			// Code page 1251 is used for all text sent and received; platforms without it fall
			// back to the system default.
			try { enc = Encoding.GetEncoding(1251); }
			catch { enc = Encoding.Default; }
		}

		public ConnectionState State { get { return state; } }
		public string HubName { get { return hubname; } }
		public string HubTopic { get { return hubtopic; } }
		/// <summary>
		/// The nick used on the hub: HubSettings.Nick, or UserSettings.Nick when that is empty.
		/// </summary>
		public string Nick { get { return mynick; } }

		/// <summary>
		/// Total share of all users, written as ExtendedUserInfo.Share is.
		/// </summary>
		public string HubShareCount
		{
			get
			{
				long total = 0;
				// ToArray takes a snapshot, so the reading thread may add or remove users during
				// the sum. Two users of 1024 and 512 bytes give 1536, shown as "1.50 KiB".
				foreach (ExtendedUserInfo u in UsersList.ToArray(typeof(ExtendedUserInfo))) total += u.ShareSize;
				return SizeToString(total);
			}
		}

		#region Connection

		/// <summary>
		/// Connects to "host" or "host:port" (411 when none is given), dropping the old connection.
		/// </summary>
		public void Connect(string address)
		{
			HubSettings.Address = address;
			// The old thread is taken before Disconnect and passed to the new thread. Disconnect
			// only closes the socket and does not wait, so the calling (window) thread never
			// blocks.
			Thread old = thread;
			Disconnect();
			thread = new Thread(new ParameterizedThreadStart(Run));
			thread.IsBackground = true;
			thread.Start(new object[] { address, old });
		}

		/// <summary>
		/// Connects again to HubSettings.Address; false when there is none.
		/// </summary>
		public bool Reconnect()
		{
			// Null and empty both count as no address.
			if (HubSettings.Address == null || HubSettings.Address == "") return false;
			Connect(HubSettings.Address);
			return true;
		}

		public void Disconnect()
		{
			TcpClient c = sock;
			if (c == null) return;
			// Shutdown wakes the reading thread, which then cleans up.
			try { c.Client.Shutdown(SocketShutdown.Both); }
			catch { }
			c.Close();
		}

		private void Run(object arg)
		{
			string address = (string)((object[])arg)[0];
			Thread old = (Thread)((object[])arg)[1];
			// The old connection ends and cleans up before this one starts.
			if (old != null) old.Join();

			string host = address;
			int port = DefaultPort;
			// The last colon splits host and port: "somehub:1412" gives host "somehub" and port
			// 1412. A colon at position 0 is not taken as a separator, so the whole text stays the
			// host with port 411.
			int pos = address.LastIndexOf(':');
			if (pos > 0)
			{
				host = address.Substring(0, pos);
				port = TConvert.StrToInt(address.Substring(pos + 1), DefaultPort);
			}
			mynick = HubSettings.Nick != null && HubSettings.Nick != "" ? HubSettings.Nick : set.UserSettings.Nick;
			hubname = "";
			hubtopic = "";

			TcpClient c = new TcpClient();
			// Published before connecting, so Disconnect can close this client even while the
			// connect is still pending.
			sock = c;
			SetState(ConnectionState.Connecting);
			Display("*** Connecting to " + address + " ...");
			bool connected = false;
			try
			{
				c.Connect(host, port);
				connected = true;
				// Read returns when the hub closes the stream. An exception after connecting, such
				// as one from Disconnect closing the socket, gets no message of its own;
				// "Disconnected." below covers it.
				Read(c.GetStream());
			}
			catch (Exception ex)
			{
				if (!connected) Display("*** Connection failed: " + ex.Message);
			}
			// Cleanup runs on every path, failed or not. Observers see the list emptied (Part)
			// before the state drops to None.
			c.Close();
			sock = null;
			UsersList.Clear();
			OnUserList(UserList.Part);
			SetState(ConnectionState.None);
			if (connected) Display("*** Disconnected.");
		}

		/// <summary>
		/// Reads commands, each ended by '|', until the hub closes.
		/// </summary>
		private void Read(NetworkStream stream)
		{
			byte[] buf = new byte[4096];
			MemoryStream cmd = new MemoryStream();
			int n;
			// Read returns 0 at end of stream. Bytes after the last '|' at that point are dropped.
			while ((n = stream.Read(buf, 0, buf.Length)) > 0)
			{
				for (int i = 0; i < n; i++)
				{
					// Bytes collect across reads, so a command split between two network reads is
					// joined before it is decoded. Commands stay as bytes until complete, so the
					// $Lock bytes reach OnLock undecoded.
					if (buf[i] != (byte)'|')
					{
						cmd.WriteByte(buf[i]);
						continue;
					}
					Command(cmd.ToArray());
					cmd.SetLength(0);
				}
			}
		}

		private void Send(string text)
		{
			Send(enc.GetBytes(text));
		}

		private void Send(byte[] data)
		{
			TcpClient c = sock;
			// Sends made while not connected are dropped silently, as are write errors below.
			if (c == null || !c.Connected) return;
			try
			{
				lock (sendlock)
				{
					c.GetStream().Write(data, 0, data.Length);
				}
			}
			catch { }
		}

		#endregion

		#region Protocol

		private void Command(byte[] data)
		{
			string cmd = enc.GetString(data);
			if (cmd.Length == 0) return;
			// Anything not starting with '$' is chat and is shown as it came, after unescaping.
			if (cmd[0] != '$')
			{
				Display(Unescape(cmd));
				return;
			}
			int pos = cmd.IndexOf(' ');
			// The name runs to the first space and the rest is the parameter: "$Hello bob" gives
			// "$Hello" and "bob". Names not handled below are ignored.
			string name = pos < 0 ? cmd : cmd.Substring(0, pos);
			string param = pos < 0 ? "" : cmd.Substring(pos + 1);
			switch (name)
			{
				case "$Lock":
					// Gets the raw bytes, because the lock must be turned into a key byte for
					// byte, not through the text encoding.
					OnLock(data);
					break;
				case "$HubName":
					hubname = param;
					break;
				case "$GetPass":
					// With no password set, this sends "$MyPass |" with an empty one.
					Send("$MyPass " + HubSettings.Password + "|");
					break;
				case "$BadPass":
					Display("*** Wrong password.");
					break;
				case "$ValidateDenide":
					Display("*** Nick " + mynick + " is already taken.");
					break;
				case "$Hello":
					OnHello(param);
					break;
				case "$NickList":
					OnNickList(param);
					break;
				case "$MyINFO":
					OnMyInfo(param);
					break;
				case "$Quit":
					OnQuit(param);
					break;
				case "$To:":
					OnTo(param);
					break;
				case "$HubTopic":
					hubtopic = param;
					if (HubTopicChange != null)
					{
						TextEventArgs e = new TextEventArgs();
						e.Text = param;
						HubTopicChange(this, e);
					}
					break;
			}
		}

		/// <summary>
		/// Answers the lock with its key and our nick. The key goes as raw bytes.
		/// </summary>
		private void OnLock(byte[] data)
		{
			// Offset 6 skips "$Lock ". The lock runs to the next space, so "$Lock ABC Pk=x" gives
			// the lock "ABC".
			int st = 6, en = st;
			while (en < data.Length && data[en] != (byte)' ') en++;
			byte[] lck = new byte[en - st];
			Array.Copy(data, st, lck, 0, lck.Length);
			MemoryStream ms = new MemoryStream();
			byte[] b = enc.GetBytes("$Key ");
			ms.Write(b, 0, b.Length);
			b = LockToKey(lck);
			ms.Write(b, 0, b.Length);
			// The key and $ValidateNick go out together in one write.
			b = enc.GetBytes("|$ValidateNick " + mynick + "|");
			ms.Write(b, 0, b.Length);
			Send(ms.ToArray());
		}

		/// <summary>
		/// The key of a lock: each byte xor the one before (the first with the last two and 5),
		/// nibbles swapped, and the bytes 0, 5, 36, 96, 124, 126 written as /%DCN000%/ and so on.
		/// </summary>
		internal static byte[] LockToKey(byte[] lck)
		{
			int len = lck.Length;
			MemoryStream ms = new MemoryStream();
			for (int i = 0; i < len; i++)
			{
				// Example with the lock "AB" (0x41, 0x42). The first byte is 0x41^0x42^0x41^5 =
				// 0x47, swapped to 0x74 ('t'). The second is 0x42^0x41 = 0x03, swapped to 0x30
				// ('0'). The key is "t0".
				int k = i == 0 ? lck[0] ^ lck[len - 1] ^ lck[len - 2] ^ 5 : lck[i] ^ lck[i - 1];
				k = ((k << 4) | (k >> 4)) & 0xFF;
				// These values are written as text, for example 36 as "/%DCN036%/", so the key
				// never holds a raw '$' or '|'.
				if (k == 0 || k == 5 || k == 36 || k == 96 || k == 124 || k == 126)
				{
					byte[] esc = Encoding.ASCII.GetBytes("/%DCN" + k.ToString("000") + "%/");
					ms.Write(esc, 0, esc.Length);
				}
				else ms.WriteByte((byte)k);
			}
			return ms.ToArray();
		}

		private void OnHello(string nick)
		{
			if (nick == mynick)
			{
				// A repeated $Hello for our own nick after login is ignored, so the follow-up
				// commands go out only once.
				if (state == ConnectionState.Active) return;
				SetState(ConnectionState.Active);
				Display("*** Logged in as " + nick + ".");
				Send("$Version 1,0091|$GetNickList|" + MyInfo());
				return;
			}
			// A $Hello for another nick adds that user only when unknown, with a LogIn event.
			if (FindUser(nick) == null) Joined(NewUser(nick));
		}

		/// <summary>
		/// Our own $MyINFO: share is EmulateShare tenths of a GiB, in bytes.
		/// </summary>
		private string MyInfo()
		{
			// The byte is widened to long before multiplying, because 255 × 2^30 would overflow an
			// int. The default 50 gives 50 × 1073741824 / 10 = 5368709120 bytes, which is 5 GiB.
			long share = (long)set.MainSettings.EmulateShare * 1073741824L / 10;
			return "$MyINFO $ALL " + mynick + " " + Escape(set.UserSettings.Description) + "<" + AppName + " V:" + AppVersion + ",M:P,H:1/0/0,S:0>$ $" +
				set.MainSettings.LanSpeed + (char)1 + "$" + Escape(set.UserSettings.Email) + "$" + share.ToString() + "$|";
		}

		private void OnNickList(string list)
		{
			// When rows were already shown, a Part event comes first so the view drops them, and
			// then a Full event rebuilds all rows from UsersList.
			bool hadrows = UsersList.Count > 0;
			// The list is split on "$$" with empty entries removed, so the trailing "$$" adds no
			// blank nick.
			foreach (string nick in list.Split(new string[] { "$$" }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (FindUser(nick) == null) NewUser(nick);
			}
			// Rows are rebuilt from the whole list, so rows already shown go first.
			if (hadrows) OnUserList(UserList.Part);
			OnUserList(UserList.Full);
			if (set.MainSettings.AutoLoadUsersShare) UpdateAllInfo();
		}

		private void OnMyInfo(string param)
		{
			// "$ALL <nick> <description><tag>$ $<connection><flag>$<e-mail>$<share>$"
			if (!param.StartsWith("$ALL ")) return;
			// "$ALL bob hi<X V:1>$ $0.1\x01$mail$1024$" gives the nick "bob" and the fields ["hi<X
			// V:1>", " ", "0.1\x01", "mail", "1024", ""].
			param = param.Substring(5);
			int sp = param.IndexOf(' ');
			if (sp < 0) return;
			string nick = param.Substring(0, sp);
			string[] f = param.Substring(sp + 1).Split('$');
			ExtendedUserInfo u = FindUser(nick);
			bool isnew = u == null;
			if (isnew) u = NewUser(nick);

			string desc = f[0];
			u.Tag = "";
			// A trailing "<...>" is split off as the tag, so "hi<X V:1>" leaves the description
			// "hi" and the tag "<X V:1>".
			int tg = desc.LastIndexOf('<');
			if (desc.EndsWith(">") && tg >= 0)
			{
				u.Tag = desc.Substring(tg);
				desc = desc.Substring(0, tg);
			}
			u.Description = Unescape(desc);
			// The last character of the connection field is a flag byte and is cut off.
			u.Connection = f.Length > 2 && f[2].Length > 0 ? f[2].Substring(0, f[2].Length - 1) : "";
			u.Email = f.Length > 3 ? Unescape(f[3]) : "";
			// A share that does not parse counts as 0.
			u.ShareSize = f.Length > 4 ? TConvert.StrToLong(f[4], 0) : 0;
			u.Share = SizeToString(u.ShareSize);
			if (isnew) Joined(u);
			else OnUserState(u, UserState.Update);
		}

		private void OnQuit(string nick)
		{
			ExtendedUserInfo u = FindUser(nick);
			if (u == null) return;
			// Removing a user shifts every later user down one place. Their Index is renumbered
			// under the same lock, so Index keeps matching their position: removing index 1 of
			// four moves indexes 2 and 3 to 1 and 2.
			lock (UsersList.SyncRoot)
			{
				UsersList.RemoveAt(u.Index);
				for (int i = u.Index; i < UsersList.Count; i++) ((ExtendedUserInfo)UsersList[i]).Index = i;
			}
			OnUserState(u, UserState.OffLine);
			if (set.MainSettings.isShowComeBacks) Display("*** " + nick + " parts.");
		}

		/// <summary>
		/// "$To: &lt;target&gt; From: &lt;sender&gt; $&lt;&lt;sender&gt;&gt; text"
		/// </summary>
		private void OnTo(string param)
		{
			// For "bob From: alice $<alice> hi", the sender is "alice" and the text is "hi". The
			// text must start after " From: ", otherwise the command is ignored.
			int fr = param.IndexOf(" From: ");
			int tx = param.IndexOf('$');
			if (fr < 0 || tx < fr) return;
			PrivateEventArgs e = new PrivateEventArgs();
			// The offset 7 is the length of " From: ".
			e.User = param.Substring(fr + 7, tx - fr - 7).Trim();
			string text = param.Substring(tx + 1);
			string head = "<" + e.User + "> ";
			// The "<sender> " prefix is stripped only when it names the same sender.
			if (text.StartsWith(head)) text = text.Substring(head.Length);
			e.Text = Unescape(text);
			if (PrivateChange != null) PrivateChange(this, e);
		}

		#endregion

		#region Users

		private ExtendedUserInfo FindUser(string nick)
		{
			// Searches a snapshot for the first exact, case-sensitive match.
			foreach (ExtendedUserInfo u in UsersList.ToArray(typeof(ExtendedUserInfo)))
				if (u.Nick == nick) return u;
			return null;
		}

		private ExtendedUserInfo NewUser(string nick)
		{
			ExtendedUserInfo u = new ExtendedUserInfo();
			u.Nick = nick;
			lock (UsersList.SyncRoot)
			{
				// ArrayList.Add returns the new position, which becomes the user's Index.
				u.Index = UsersList.Add(u);
			}
			return u;
		}

		private void Joined(ExtendedUserInfo u)
		{
			OnUserState(u, UserState.LogIn);
			if (set.MainSettings.isShowComeBacks) Display("*** " + u.Nick + " joins.");
		}

		/// <summary>
		/// Asks the hub for one user's $MyINFO.
		/// </summary>
		public void UpdateInfo(string nick)
		{
			Send("$GetINFO " + nick + " " + mynick + "|");
		}

		public void UpdateAllInfo()
		{
			StringBuilder sb = new StringBuilder();
			foreach (ExtendedUserInfo u in UsersList.ToArray(typeof(ExtendedUserInfo)))
				sb.Append("$GetINFO " + u.Nick + " " + mynick + "|");
			// All requests go out in one write. Nothing is sent with no users.
			if (sb.Length > 0) Send(sb.ToString());
		}

		#endregion

		#region Chat

		public void Message(string text)
		{
			Send("<" + mynick + "> " + Escape(text) + "|");
		}

		public void MessagePM(string nick, string text)
		{
			Send("$To: " + nick + " From: " + mynick + " $<" + mynick + "> " + Escape(text) + "|");
		}

		private static string Escape(string text)
		{
			// Only '$' and '|' are escaped, the protocol's own separators. Unescape reverses both
			// when text is shown.
			return text.Replace("$", "&#36;").Replace("|", "&#124;");
		}

		private static string Unescape(string text)
		{
			return text.Replace("&#36;", "$").Replace("&#124;", "|");
		}

		#endregion

		#region Events

		private void Display(string text)
		{
			if (DisplayChange == null) return;
			TextEventArgs e = new TextEventArgs();
			e.Text = text;
			DisplayChange(this, e);
		}

		private void SetState(ConnectionState value)
		{
			state = value;
			if (ConnectionChange == null) return;
			ConnectionChangeEventArgs e = new ConnectionChangeEventArgs();
			e.State = value;
			ConnectionChange(this, e);
		}

		private void OnUserState(ExtendedUserInfo user, UserState value)
		{
			if (UserStateChange == null) return;
			UserStateEventArgs e = new UserStateEventArgs();
			e.User = user;
			e.State = value;
			UserStateChange(this, e);
		}

		private void OnUserList(UserList value)
		{
			if (UserListChange == null) return;
			UserListEventArgs e = new UserListEventArgs();
			e.List = value;
			UserListChange(this, e);
		}

		#endregion

		/// <summary>
		/// A size in bytes as text: "512 B", "1.50 KiB", "5.00 GiB".
		/// </summary>
		internal static string SizeToString(long size)
		{
			string[] units = new string[] { "B", "KiB", "MiB", "GiB", "TiB", "PiB" };
			double value = size;
			int u = 0;
			// The size is divided by 1024 until it drops below 1024 or reaches PiB. Values under
			// 1024 keep the whole byte count, for example "512 B".
			while (value >= 1024 && u < units.Length - 1)
			{
				value /= 1024;
				u++;
			}
			if (u == 0) return size.ToString() + " B";
			// The invariant culture always gives a '.' separator: 5368709120 becomes "5.00 GiB".
			return value.ToString("f2", System.Globalization.CultureInfo.InvariantCulture) + " " + units[u];
		}
	}
}
