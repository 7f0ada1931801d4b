// Stand-in hub: a small server of the text hub protocol (../../../shared/nmdc.md) for PocketDC
// to talk to, since no such server can be had here. It listens on 127.0.0.1 only.
// Usage: StubHub.exe <port> <hub name> <topic> [nick=password ...]
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StubHub
{
	public class Hub
	{
		// Latin-1 keeps every byte as it came, so text is passed on unchanged.
		internal static readonly Encoding Wire = Encoding.GetEncoding(28591);

		private TcpListener listener;
		private ArrayList sessions = new ArrayList();
		private Hashtable passwords;
		internal string Name;
		internal string Topic;

		public Hub(int port, string name, string topic, Hashtable passwords)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			Name = name;
			Topic = topic;
			this.passwords = passwords;
		}

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		public void Start()
		{
			listener.Start();
			Thread t = new Thread(new ThreadStart(Accept));
			t.IsBackground = true;
			t.Start();
		}

		public void Stop()
		{
			listener.Stop();
			foreach (Session s in Sessions()) s.Close();
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					Session s = new Session(this, listener.AcceptTcpClient());
					lock (sessions) sessions.Add(s);
					s.Start();
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		internal Session[] Sessions()
		{
			lock (sessions) return (Session[])sessions.ToArray(typeof(Session));
		}

		internal Session Find(string nick)
		{
			foreach (Session s in Sessions())
				if (s.Nick == nick && s.LoggedIn) return s;
			return null;
		}

		/// <summary>
		/// Claims a nick for a session; false when another session has it.
		/// </summary>
		internal bool Claim(Session who, string nick)
		{
			lock (sessions)
			{
				foreach (Session s in sessions)
					if (s != who && s.Nick == nick) return false;
				who.Nick = nick;
				return true;
			}
		}

		internal string Password(string nick)
		{
			return (string)passwords[nick];
		}

		internal void ToAll(string text)
		{
			foreach (Session s in Sessions())
				if (s.LoggedIn) s.Send(text);
		}

		internal string NickList()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Session s in Sessions())
				if (s.LoggedIn) sb.Append(s.Nick + "$$");
			return sb.ToString();
		}

		internal void Gone(Session s)
		{
			lock (sessions) sessions.Remove(s);
			if (s.LoggedIn) ToAll("$Quit " + s.Nick + "|");
		}

		public static void Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.WriteLine("Usage: StubHub.exe <port> <hub name> <topic> [nick=password ...]");
				return;
			}
			Hashtable regs = new Hashtable();
			for (int i = 3; i < args.Length; i++)
			{
				int eq = args[i].IndexOf('=');
				if (eq > 0) regs[args[i].Substring(0, eq)] = args[i].Substring(eq + 1);
			}
			Hub hub = new Hub(int.Parse(args[0]), args[1], args[2], regs);
			hub.Start();
			Console.WriteLine("Hub \"" + hub.Name + "\" listening on 127.0.0.1:" + hub.Port + ". Enter ends it.");
			// Without a console to read from, it runs until it is killed.
			if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
			hub.Stop();
		}
	}

	/// <summary>
	/// One connected client, read on its own thread.
	/// </summary>
	internal class Session
	{
		private Hub hub;
		private TcpClient client;
		private string lck;
		private bool keyok;
		private string myinfo;
		internal string Nick;
		internal bool LoggedIn;

		public Session(Hub hub, TcpClient client)
		{
			this.hub = hub;
			this.client = client;
			StringBuilder sb = new StringBuilder("EXTENDEDPROTOCOL_");
			Random r = new Random(GetHashCode());
			for (int i = 0; i < 16; i++) sb.Append((char)r.Next(33, 127));
			lck = sb.ToString().Replace("|", "x").Replace("$", "y").Replace(" ", "z");
		}

		public void Start()
		{
			Thread t = new Thread(new ThreadStart(Run));
			t.IsBackground = true;
			t.Start();
		}

		public void Close()
		{
			try { client.Client.Shutdown(SocketShutdown.Both); }
			catch { }
			client.Close();
		}

		public void Send(string text)
		{
			byte[] b = Hub.Wire.GetBytes(text);
			try
			{
				lock (this) client.GetStream().Write(b, 0, b.Length);
			}
			catch { }
		}

		private void Run()
		{
			Send("$Lock " + lck + " Pk=StubHub|$HubName " + hub.Name + "|");
			try
			{
				NetworkStream st = client.GetStream();
				StringBuilder cmd = new StringBuilder();
				byte[] buf = new byte[4096];
				int n;
				while (client.Connected && (n = st.Read(buf, 0, buf.Length)) > 0)
				{
					foreach (char c in Hub.Wire.GetString(buf, 0, n))
					{
						if (c != '|') { cmd.Append(c); continue; }
						if (!Handle(cmd.ToString())) { Close(); break; }
						cmd.Length = 0;
					}
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			client.Close();
			hub.Gone(this);
		}

		/// <summary>
		/// Handles one command; false closes the connection.
		/// </summary>
		private bool Handle(string cmd)
		{
			if (cmd.Length == 0) return true;
			if (cmd[0] == '<')
			{
				// Chat goes to everybody, the sender too, under the sender's own nick only.
				if (LoggedIn && cmd.StartsWith("<" + Nick + "> ")) hub.ToAll(cmd + "|");
				return true;
			}
			int sp = cmd.IndexOf(' ');
			string name = sp < 0 ? cmd : cmd.Substring(0, sp);
			string arg = sp < 0 ? "" : cmd.Substring(sp + 1);
			if (name == "$Key")
			{
				keyok = arg == Key(lck);
				return keyok;
			}
			if (!keyok) return false;
			switch (name)
			{
				case "$ValidateNick":
					if (Nick != null) return false;
					if (arg == "" || !hub.Claim(this, arg))
					{
						Send("$ValidateDenide " + arg + "|");
						return false;
					}
					if (hub.Password(arg) != null) Send("$GetPass|");
					else LogIn();
					return true;
				case "$MyPass":
					if (Nick == null || LoggedIn) return false;
					if (arg != hub.Password(Nick))
					{
						Send("$BadPass|");
						return false;
					}
					LogIn();
					return true;
			}
			if (!LoggedIn) return true;
			// This stub drops commands not listed here, such as $Search or $ConnectToMe, without
			// an answer; a real hub of this protocol relays them to other users.
			switch (name)
			{
				case "$GetNickList":
					// The operator list is always empty in this stub, while a real hub lists its
					// operators in $OpList.
					Send("$NickList " + hub.NickList() + "|$OpList |");
					break;
				case "$MyINFO":
					if (arg.StartsWith("$ALL " + Nick + " "))
					{
						myinfo = cmd;
						hub.ToAll(cmd + "|");
					}
					break;
				case "$GetINFO":
					Session who = hub.Find(arg.Split(' ')[0]);
					if (who != null && who.myinfo != null) Send(who.myinfo + "|");
					break;
				case "$To:":
					string[] w = arg.Split(' ');
					Session to = hub.Find(w[0]);
					if (to != null && w.Length > 2 && w[1] == "From:" && w[2] == Nick) to.Send(cmd + "|");
					break;
			}
			return true;
		}

		private void LogIn()
		{
			LoggedIn = true;
			hub.ToAll("$Hello " + Nick + "|");
			Send("$HubTopic " + hub.Topic + "|");
		}

		/// <summary>
		/// The key a client must answer to the lock with.
		/// </summary>
		internal static string Key(string lck)
		{
			byte[] l = Hub.Wire.GetBytes(lck);
			StringBuilder key = new StringBuilder();
			for (int i = 0; i < l.Length; i++)
			{
				int v = l[i] ^ (i == 0 ? l[l.Length - 1] ^ l[l.Length - 2] ^ 5 : l[i - 1]);
				v = (v >> 4 | v << 4) & 255;
				if (v == 0 || v == 5 || v == 36 || v == 96 || v == 124 || v == 126) key.AppendFormat("/%DCN{0:D3}%/", v);
				else key.Append((char)v);
			}
			return key.ToString();
		}
	}
}
