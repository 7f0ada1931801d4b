/*
 * Runs DClient against a StubHub Hub on the loopback address and checks what the client reports
 * through its events and properties. Each test gets a fresh hub from the constructor. Clients are
 * made through User, so Dispose can disconnect them all before it stops the hub. A Probe
 * subscribes to the client's events and stores each report in a list. Tests poll those lists with
 * Helpers.WaitFor, which pumps window messages for up to ten seconds, because replies from the hub
 * arrive after the calling method has returned.
 */
using System;
using System.Collections;
using System.Text;
using DravoTix.PocketDC;
using StubHub;
using Xunit;

namespace DravoTix.Tests
{
	/// <summary>
	/// One hub user: a DClient and what its events told.
	/// </summary>
	internal class Probe
	{
		public DClient Client;
		public Settings Set = new Settings();
		/// <summary>
		/// Each list is wrapped by ArrayList.Synchronized so the event handlers can add to it while
		/// the test polls and reads the same list.
		/// </summary>
		public ArrayList Lines = ArrayList.Synchronized(new ArrayList());
		public ArrayList States = ArrayList.Synchronized(new ArrayList());
		public ArrayList Lists = ArrayList.Synchronized(new ArrayList());
		public ArrayList Privates = ArrayList.Synchronized(new ArrayList());
		public ArrayList Connections = ArrayList.Synchronized(new ArrayList());

		public Probe(string nick)
		{
			Set.UserSettings.Nick = nick;
			Client = new DClient(Set);
			Client.DisplayChange += delegate(object s, TextEventArgs e) { Lines.Add(e.Text); };
			// LogIn and OnLine are one value, so names are given here.
			string[] states = new string[] { "LogIn", "Update", "OffLine" };
			// Entries read as name, nick and index, for example "LogIn carol 2". The state is cast
			// to an int and used as an index into the names above, so state 0 gives "LogIn".
			Client.UserStateChange += delegate(object s, UserStateEventArgs e) { States.Add(states[(int)e.State] + " " + e.User.Nick + " " + e.User.Index); };
			Client.UserListChange += delegate(object s, UserListEventArgs e) { Lists.Add(e.List); };
			Client.PrivateChange += delegate(object s, PrivateEventArgs e) { Privates.Add(e.User + ": " + e.Text); };
			Client.ConnectionChange += delegate(object s, ConnectionChangeEventArgs e) { Connections.Add(e.State); };
		}

		public bool Heard(string line)
		{
			// Compares whole entries, so the text must match a display line exactly, not just a
			// part of it.
			return Helpers.WaitFor(delegate { return Lines.Contains(line); });
		}

		public bool LogIn(int port)
		{
			Client.Connect("127.0.0.1:" + port);
			// Connect only starts the work. A login counts only when the state is Active and the
			// hub has sent back a non-empty user list.
			return Helpers.WaitFor(delegate { return Client.State == ConnectionState.Active && Client.UsersList.Count > 0; });
		}

		public ExtendedUserInfo User(string nick)
		{
			// Scans a copy of the list and gives null when no user has that nick, which the tests
			// use to wait for a user to appear.
			foreach (ExtendedUserInfo u in Client.UsersList.ToArray(typeof(ExtendedUserInfo)))
				if (u.Nick == nick) return u;
			return null;
		}
	}

	public class ClientTests : IDisposable
	{
		private Hub hub;
		private ArrayList probes = new ArrayList();

		public ClientTests()
		{
			// Maps a registered nick to its password; the hub refuses that nick without the
			// matching password.
			Hashtable regs = new Hashtable();
			regs["reg"] = "secret";
			// Port 0 is passed here, and the tests connect to whatever hub.Port reports.
			hub = new Hub(0, "Test Hub", "The topic", regs);
			hub.Start();
		}

		public void Dispose()
		{
			foreach (Probe p in probes) p.Client.Disconnect();
			hub.Stop();
		}

		private Probe User(string nick)
		{
			Probe p = new Probe(nick);
			probes.Add(p);
			return p;
		}

		[Fact]
		public void Client_LogsInAndListsUsersWithTheirInfo()
		{
			Probe alice = User("alice");
			alice.Set.UserSettings.Description = "Hi all";
			alice.Set.UserSettings.Email = "a@x.org";
			alice.Set.MainSettings.LanSpeed = "1";
			alice.Set.MainSettings.EmulateShare = 20;
			Assert.True(alice.LogIn(hub.Port));
			Assert.Equal("Test Hub", alice.Client.HubName);
			Assert.True(alice.Heard("*** Logged in as alice."));
			Assert.True(Helpers.WaitFor(delegate { return alice.Client.HubTopic == "The topic"; }));

			Probe bob = User("bob");
			Assert.True(bob.LogIn(hub.Port));
			// The list can hold alice before her details arrive, so the wait also requires a
			// non-empty email.
			Assert.True(Helpers.WaitFor(delegate { return bob.Client.UsersList.Count == 2 && bob.User("alice").Email != ""; }));
			ExtendedUserInfo a = bob.User("alice");
			Assert.Equal(0, a.Index);
			Assert.Equal("Hi all", a.Description);
			Assert.Equal("<PocketDC V:1.0,M:P,H:1/0/0,S:0>", a.Tag);
			Assert.Equal("1", a.Connection);
			Assert.Equal("a@x.org", a.Email);
			Assert.Equal("2.00 GiB", a.Share);
			Assert.True(Helpers.WaitFor(delegate { return bob.Client.HubShareCount == "7.00 GiB"; }));
			Assert.True(bob.Lists.Contains(UserList.Full));
		}

		[Fact]
		public void Client_ChatsBothWaysAndSendsPrivateMessagesToTheTargetOnly()
		{
			Probe alice = User("alice");
			Probe bob = User("bob");
			Assert.True(alice.LogIn(hub.Port));
			Assert.True(bob.LogIn(hub.Port));
			// The text holds '$' and '|'. The assertions check that both come back unchanged to
			// the other client and, as an echo, to the sender.
			alice.Client.Message("costs $5 | cheap");
			Assert.True(bob.Heard("<alice> costs $5 | cheap"));
			Assert.True(alice.Heard("<alice> costs $5 | cheap"));
			bob.Client.Message("ok");
			Assert.True(alice.Heard("<bob> ok"));

			bob.Client.MessagePM("alice", "just $you");
			Assert.True(Helpers.WaitFor(delegate { return alice.Privates.Contains("bob: just $you"); }));
			// Only the target receives the private message; the sender's own list stays empty.
			Assert.Empty(bob.Privates);
		}

		[Fact]
		public void Client_FollowsJoinsAndQuits()
		{
			Probe alice = User("alice");
			// Set before LogIn so that the join lines asserted below are printed.
			alice.Set.MainSettings.isShowComeBacks = true;
			Assert.True(alice.LogIn(hub.Port));
			Probe bob = User("bob");
			Probe carol = User("carol");
			Assert.True(bob.LogIn(hub.Port));
			Assert.True(carol.LogIn(hub.Port));
			Assert.True(alice.Heard("*** bob joins."));
			Assert.True(Helpers.WaitFor(delegate { return alice.States.Contains("LogIn carol 2"); }));

			bob.Client.Disconnect();
			Assert.True(alice.Heard("*** bob parts."));
			// After bob, at index 1, leaves, the remaining users close up: carol moves from index
			// 2 to 1, and the count drops from 3 to 2.
			Assert.True(alice.States.Contains("OffLine bob 1"));
			Assert.Equal(2, alice.Client.UsersList.Count);
			Assert.Equal(1, alice.User("carol").Index);
		}

		[Fact]
		public void Client_AsksForOneOrAllUsersInfo()
		{
			Probe alice = User("alice");
			alice.Set.UserSettings.Description = "first";
			Assert.True(alice.LogIn(hub.Port));
			Probe bob = User("bob");
			// With automatic loading off, bob sees alice in the list but not her description,
			// until UpdateInfo asks for it.
			bob.Set.MainSettings.AutoLoadUsersShare = false;
			Assert.True(bob.LogIn(hub.Port));
			Assert.True(Helpers.WaitFor(delegate { return bob.User("alice") != null; }));
			Assert.Equal("", bob.User("alice").Description);

			bob.Client.UpdateInfo("alice");
			Assert.True(Helpers.WaitFor(delegate { return bob.States.Contains("Update alice 0"); }));
			Assert.Equal("first", bob.User("alice").Description);
			// Cleared so the wait below can be satisfied only by updates from UpdateAllInfo.
			bob.States.Clear();
			bob.Client.UpdateAllInfo();
			Assert.True(Helpers.WaitFor(delegate { return bob.States.Contains("Update alice 0") && bob.States.Contains("Update bob 1"); }));
		}

		[Fact]
		public void Client_RegisteredNickNeedsItsPassword()
		{
			Probe wrong = User("x");
			// HubSettings.Nick is what the hub sees; the "x" given to the Probe is not used for
			// this login.
			wrong.Client.HubSettings.Nick = "reg";
			wrong.Client.HubSettings.Password = "guess";
			wrong.Client.Connect("127.0.0.1:" + hub.Port);
			Assert.True(wrong.Heard("*** Wrong password."));
			Assert.True(wrong.Heard("*** Disconnected."));
			Assert.Equal(ConnectionState.None, wrong.Client.State);

			Probe right = User("x");
			right.Client.HubSettings.Nick = "reg";
			right.Client.HubSettings.Password = "secret";
			Assert.True(right.LogIn(hub.Port));
			Assert.Equal("reg", right.User("reg").Nick);
		}

		[Fact]
		public void Client_NickTakenIsRefused()
		{
			Probe first = User("alice");
			Assert.True(first.LogIn(hub.Port));
			Probe second = User("alice");
			second.Client.Connect("127.0.0.1:" + hub.Port);
			Assert.True(second.Heard("*** Nick alice is already taken."));
			Assert.True(second.Heard("*** Disconnected."));
			Assert.Equal(ConnectionState.Active, first.Client.State);
		}

		[Fact]
		public void Client_DisconnectEmptiesTheListAndReconnectComesBack()
		{
			Probe alice = User("alice");
			// Reconnect returns false before any address has been used.
			Assert.False(alice.Client.Reconnect());
			Assert.True(alice.LogIn(hub.Port));
			alice.Client.Disconnect();
			Assert.True(alice.Heard("*** Disconnected."));
			Assert.Equal(ConnectionState.None, alice.Client.State);
			Assert.Empty(alice.Client.UsersList);
			// Disconnecting reports a Part list change and a None connection state as the last
			// events.
			Assert.Equal(UserList.Part, alice.Lists[alice.Lists.Count - 1]);
			Assert.Equal(ConnectionState.None, alice.Connections[alice.Connections.Count - 1]);

			Assert.True(alice.Client.Reconnect());
			Assert.True(Helpers.WaitFor(delegate { return alice.Client.State == ConnectionState.Active; }));
			Assert.Equal("127.0.0.1:" + hub.Port, alice.Client.HubSettings.Address);
		}

		[Fact]
		public void Client_ReportsAFailedConnection()
		{
			Probe alice = User("alice");
			// The hub is stopped first, so the connection attempt fails while hub.Port still gives
			// the port the hub had.
			hub.Stop();
			alice.Client.Connect("127.0.0.1:" + hub.Port);
			Assert.True(Helpers.WaitFor(delegate { return alice.Connections.Contains(ConnectionState.None); }));
			Assert.Equal("*** Connecting to 127.0.0.1:" + hub.Port + " ...", alice.Lines[0]);
			Assert.StartsWith("*** Connection failed: ", (string)alice.Lines[1]);
		}

		[Fact]
		public void Client_KeyOfALock()
		{
			// Code page 28591 maps each byte to the character of the same value, so these strings
			// stand for exact byte sequences.
			Encoding raw = Encoding.GetEncoding(28591);
			Assert.Equal(raw.GetBytes("v/%DCN000%/0"), DClient.LockToKey(raw.GetBytes("aab")));
			Assert.Equal(new byte[] { 196, 209, 192 }, DClient.LockToKey(raw.GetBytes("EXT")));
		}
	}
}
