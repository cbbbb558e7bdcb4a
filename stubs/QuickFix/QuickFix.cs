// Stand-in for the QuickFix FIX engine (the served QuickFIXn needs net8 and seals its fields):
// a small FIX 4.2 tag=value engine over TCP with only the pieces the TT adapter's FixApi and the
// FIX counterparty stand-in call: fields, messages with repeating groups, sessions started by a
// SocketInitiator or taken by a SocketAcceptor, logon (refused with RejectLogon), heartbeats,
// logout, and the Application callbacks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QuickFix
{
	public class StringField
	{
		private int		tag;
		private string	value;

		public StringField(int tag) : this(tag, string.Empty) {}

		public StringField(int tag, string value)
		{
			this.tag	= tag;
			this.value	= value;
		}

		public int getField() { return tag; }

		public string getValue() { return value; }

		public void setValue(string value) { this.value = value; }
	}

	/// <summary>FIX tag 167</summary>
	public class SecurityType : StringField
	{
		public SecurityType() : base(167) {}

		public SecurityType(string value) : base(167, value) {}
	}

	/// <summary>
	/// Message type (35) and the header fields the session sets live in the header; the body is
	/// kept in order, so a repeating group is its count field followed by its entries.
	/// </summary>
	public class Message
	{
		public const char SOH = '\u0001';

		private List<KeyValuePair<int, string>>	body	= new List<KeyValuePair<int, string>>();
		private Dictionary<int, string>			header	= new Dictionary<int, string>();

		public Message() {}

		public Message(string msgType) { header[35] = msgType; }

		public string getMsgType() { return getHeaderField(35); }

		public string getHeaderField(int tag) { string value; return header.TryGetValue(tag, out value) ? value : null; }

		public void setHeaderField(int tag, string value) { header[tag] = value; }

		public void setField(StringField field) { setField(field.getField(), field.getValue()); }

		public void setField(int tag, string value)
		{
			for (int i = 0; i < body.Count; i++)
				if (body[i].Key == tag)
				{
					body[i] = new KeyValuePair<int, string>(tag, value);
					return;
				}
			body.Add(new KeyValuePair<int, string>(tag, value));
		}

		public void setField(int tag, double value) { setField(tag, value.ToString("0.##########", CultureInfo.InvariantCulture)); }

		/// <summary>Appends a field even when the tag is already there (group entries).</summary>
		public void addField(int tag, string value) { body.Add(new KeyValuePair<int, string>(tag, value)); }

		public bool isSetField(int tag) { return getField(tag) != null; }

		/// <summary>
		/// A missing tag gives null here, so getDouble and getInt then throw ArgumentNullException,
		/// where QuickFIX/n throws FieldNotFoundException.
		/// </summary>
		public string getField(int tag)
		{
			foreach (KeyValuePair<int, string> field in body)
				if (field.Key == tag)
					return field.Value;
			return null;
		}

		public double getDouble(int tag) { return double.Parse(getField(tag), CultureInfo.InvariantCulture); }

		/// <summary>
		/// Text such as "2.7" gives 2 here, where QuickFIX/n throws on a value that is not an
		/// integer.
		/// </summary>
		public int getInt(int tag) { return (int) double.Parse(getField(tag), CultureInfo.InvariantCulture); }

		/// <summary>
		/// The entries of a repeating group, each starting at the group's first tag.
		/// </summary>
		public List<Dictionary<int, string>> getGroups(int firstTag)
		{
			List<Dictionary<int, string>>	groups	= new List<Dictionary<int, string>>();
			Dictionary<int, string>			group	= null;
			foreach (KeyValuePair<int, string> field in body)
			{
				if (field.Key == firstTag)
					groups.Add(group = new Dictionary<int, string>());
				// Entries split only at the first tag, so fields after the group land in its last
				// entry; QuickFIX/n takes a group's member tags from its data dictionary.
				if (group != null && !group.ContainsKey(field.Key))
					group[field.Key] = field.Value;
			}
			return groups;
		}

		public override string ToString()
		{
			StringBuilder fields = new StringBuilder();
			fields.Append("35=" + header[35] + SOH);
			foreach (KeyValuePair<int, string> field in header)
				if (field.Key != 8 && field.Key != 9 && field.Key != 35 && field.Key != 10)
					fields.Append(field.Key + "=" + field.Value + SOH);
			foreach (KeyValuePair<int, string> field in body)
				fields.Append(field.Key + "=" + field.Value + SOH);
			string	text	= "8=FIX.4.2" + SOH + "9=" + Encoding.ASCII.GetByteCount(fields.ToString()) + SOH + fields;
			int		sum		= 0;
			foreach (byte b in Encoding.ASCII.GetBytes(text))
				sum += b;
			return text + "10=" + (sum % 256).ToString("000") + SOH;
		}

		/// <summary>
		/// BodyLength and CheckSum go unchecked here, where QuickFIX/n validates both.
		/// </summary>
		public static Message Parse(string text)
		{
			Message message = new Message();
			foreach (string pair in text.Split(new char[] { SOH }, StringSplitOptions.RemoveEmptyEntries))
			{
				int		eq	= pair.IndexOf('=');
				int		tag	= int.Parse(pair.Substring(0, eq), CultureInfo.InvariantCulture);
				string	val	= pair.Substring(eq + 1);
				if (tag == 8 || tag == 9 || tag == 10 || tag == 34 || tag == 35 || tag == 49 || tag == 52 || tag == 56)
					message.header[tag] = val;
				else
					message.body.Add(new KeyValuePair<int, string>(tag, val));
			}
			return message;
		}
	}

	public class SessionID
	{
		private string senderCompID, targetCompID;

		public SessionID(string senderCompID, string targetCompID)
		{
			this.senderCompID = senderCompID;
			this.targetCompID = targetCompID;
		}

		public string getSenderCompID() { return senderCompID; }

		public string getTargetCompID() { return targetCompID; }

		public override string ToString() { return "FIX.4.2:" + senderCompID + "->" + targetCompID; }
	}

	public interface Application
	{
		void onCreate(SessionID sessionID);
		void onLogon(SessionID sessionID);
		void onLogout(SessionID sessionID);
		void toAdmin(Message message, SessionID sessionID);
		void toApp(Message message, SessionID sessionID);
		void fromAdmin(Message message, SessionID sessionID);
		void fromApp(Message message, SessionID sessionID);
	}

	/// <summary>Thrown by an acceptor's fromAdmin to refuse a logon; the text goes back in the Logout.</summary>
	public class RejectLogon : Exception
	{
		public RejectLogon(string text) : base(text) {}
	}

	/// <summary>
	/// Per session: SocketConnectHost, SocketConnectPort (initiator), SocketAcceptPort
	/// (acceptor), SenderCompID, TargetCompID, HeartBtInt.
	/// </summary>
	public class SessionSettings
	{
		internal List<Dictionary<string, string>> sessions = new List<Dictionary<string, string>>();

		public void add(Dictionary<string, string> session) { sessions.Add(session); }
	}

	public class Session
	{
		private static Dictionary<string, Session>	sessions	= new Dictionary<string, Session>();

		private Application		application;
		private TcpClient		client;
		private int				heartBtInt;
		private bool			initiator;
		private bool			loggedOn;
		private int				nextSeqNum	= 1;
		private SessionID		sessionID;
		private Stream			stream;
		private Timer			timer;

		internal Session(Application application, SessionID sessionID, TcpClient client, bool initiator, int heartBtInt)
		{
			this.application	= application;
			this.sessionID		= sessionID;
			this.client			= client;
			this.stream			= client.GetStream();
			this.initiator		= initiator;
			this.heartBtInt		= heartBtInt;
			lock (sessions)
				sessions[sessionID.ToString()] = this;
			application.onCreate(sessionID);
			Thread thread = new Thread(new ThreadStart(Run));
			thread.IsBackground	= true;
			thread.Name			= "QuickFix " + sessionID;
			thread.Start();
		}

		public bool isLoggedOn() { return loggedOn; }

		public static Session lookupSession(SessionID sessionID)
		{
			Session session;
			lock (sessions)
				return sessions.TryGetValue(sessionID.ToString(), out session) ? session : null;
		}

		/// <summary>
		/// An unknown session gives false here, where QuickFIX/n throws SessionNotFound.
		/// </summary>
		public static bool sendToTarget(Message message, SessionID sessionID)
		{
			Session session = lookupSession(sessionID);
			return session != null && session.send(message);
		}

		public bool send(Message message)
		{
			string type = message.getMsgType();
			try
			{
				if (type == "A" || type == "0" || type == "1" || type == "5")
					application.toAdmin(message, sessionID);
				else
					application.toApp(message, sessionID);
				lock (this)
				{
					message.setHeaderField(49, sessionID.getSenderCompID());
					message.setHeaderField(56, sessionID.getTargetCompID());
					message.setHeaderField(34, (nextSeqNum++).ToString(CultureInfo.InvariantCulture));
					message.setHeaderField(52, DateTime.UtcNow.ToString("yyyyMMdd-HH:mm:ss", CultureInfo.InvariantCulture));
					byte[] bytes = Encoding.ASCII.GetBytes(message.ToString());
					stream.Write(bytes, 0, bytes.Length);
				}
				return true;
			}
			catch (IOException) { return false; }
			catch (ObjectDisposedException) { return false; }
		}

		internal void logon()
		{
			Message logon = new Message("A");
			logon.setField(98, "0");
			logon.setField(108, heartBtInt.ToString(CultureInfo.InvariantCulture));
			send(logon);
		}

		public void logout(string text)
		{
			Message logout = new Message("5");
			if (text != null && text.Length > 0)
				logout.setField(58, text);
			send(logout);
			// The connection closes at once, where QuickFIX/n waits for the counterparty's Logout
			// before disconnecting.
			disconnect();
		}

		internal void disconnect()
		{
			if (timer != null)
				timer.Dispose();
			client.Close();
		}

		private void Run()
		{
			StringBuilder	buffer	= new StringBuilder();
			byte[]			bytes	= new byte[8192];
			try
			{
				int read;
				while ((read = stream.Read(bytes, 0, bytes.Length)) > 0)
				{
					buffer.Append(Encoding.ASCII.GetString(bytes, 0, read));
					int end;
					// a message ends with its checksum field
					while ((end = IndexOfEnd(buffer.ToString())) > 0)
					{
						string text = buffer.ToString(0, end);
						buffer.Remove(0, end);
						Receive(Message.Parse(text));
					}
				}
			}
			catch (IOException) {}
			catch (ObjectDisposedException) {}
			finally
			{
				if (timer != null)
					timer.Dispose();
				lock (sessions)
					if (sessions.ContainsKey(sessionID.ToString()) && sessions[sessionID.ToString()] == this)
						sessions.Remove(sessionID.ToString());
				client.Close();
				if (loggedOn)
				{
					loggedOn = false;
					application.onLogout(sessionID);
				}
			}
		}

		private static int IndexOfEnd(string text)
		{
			int start = text.StartsWith("10=") ? 0 : text.IndexOf(Message.SOH + "10=");
			if (start < 0)
				return -1;
			int end = text.IndexOf(Message.SOH, start + 1);
			return end < 0 ? -1 : end + 1;
		}

		/// <summary>
		/// Incoming MsgSeqNum is never checked, so a gap brings no ResendRequest, unlike
		/// QuickFIX/n.
		/// </summary>
		internal void Receive(Message message)
		{
			string type = message.getMsgType();
			if (type == "A" || type == "0" || type == "1" || type == "5")
			{
				if (type == "A" && !initiator)
				{
					try { application.fromAdmin(message, sessionID); }
					catch (RejectLogon reject)
					{
						logout(reject.Message);
						return;
					}
					Message reply = new Message("A");
					reply.setField(98, "0");
					reply.setField(108, message.getField(108) ?? heartBtInt.ToString(CultureInfo.InvariantCulture));
					send(reply);
				}
				else
					application.fromAdmin(message, sessionID);

				if (type == "A")
				{
					loggedOn = true;
					if (heartBtInt > 0)
						timer = new Timer(new TimerCallback(OnHeartbeat), null, heartBtInt * 1000, heartBtInt * 1000);
					application.onLogon(sessionID);
				}
				else if (type == "1")
				{
					Message heartbeat = new Message("0");
					heartbeat.setField(112, message.getField(112) ?? string.Empty);
					send(heartbeat);
				}
				else if (type == "5")
				{
					// Only an acceptor answers a Logout here; QuickFIX/n answers a Logout it did
					// not start in either role.
					if (loggedOn && initiator == false)
						send(new Message("5"));
					disconnect();
				}
			}
			else if (loggedOn)
				application.fromApp(message, sessionID);
		}

		private void OnHeartbeat(object state)
		{
			send(new Message("0"));
		}
	}

	/// <summary>Connects each configured session and logs it on.</summary>
	public class SocketInitiator
	{
		private Application			application;
		private List<Session>		started		= new List<Session>();
		private SessionSettings		settings;

		public SocketInitiator(Application application, SessionSettings settings)
		{
			this.application	= application;
			this.settings		= settings;
		}

		/// <summary>Throws when a counterparty cannot be reached.</summary>
		public void start()
		{
			foreach (Dictionary<string, string> setting in settings.sessions)
			{
				TcpClient client = new TcpClient();
				// QuickFIX/n would keep retrying every ReconnectInterval instead of throwing.
				client.Connect(setting["SocketConnectHost"], int.Parse(setting["SocketConnectPort"], CultureInfo.InvariantCulture));
				Session session = new Session(application, new SessionID(setting["SenderCompID"], setting["TargetCompID"]), client, true, setting.ContainsKey("HeartBtInt") ? int.Parse(setting["HeartBtInt"], CultureInfo.InvariantCulture) : 30);
				started.Add(session);
				session.logon();
			}
		}

		public void stop()
		{
			foreach (Session session in started)
				if (session.isLoggedOn())
					session.logout(string.Empty);
				else
					session.disconnect();
			started.Clear();
		}
	}

	/// <summary>Takes the sessions that connect to the configured port, one per SenderCompID.</summary>
	public class SocketAcceptor
	{
		private Application		application;
		private TcpListener		listener;
		private SessionSettings	settings;

		public SocketAcceptor(Application application, SessionSettings settings)
		{
			this.application	= application;
			this.settings		= settings;
		}

		public int getPort() { return ((IPEndPoint) listener.LocalEndpoint).Port; }

		public void start()
		{
			Dictionary<string, string> setting = settings.sessions[0];
			// Only the first session's port and the loopback address are used; QuickFIX/n listens
			// for every configured session, on all addresses unless SocketAcceptHost is set.
			listener = new TcpListener(IPAddress.Loopback, int.Parse(setting["SocketAcceptPort"], CultureInfo.InvariantCulture));
			listener.Start();
			Thread thread = new Thread(new ThreadStart(Accept));
			thread.IsBackground	= true;
			thread.Start();
		}

		public void stop() { listener.Stop(); }

		private void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					// the session is named once its first message tells who is calling
					new Thread(delegate() { Take(client); }) { IsBackground = true }.Start();
				}
			}
			catch (SocketException) {}
			catch (ObjectDisposedException) {}
		}

		private void Take(TcpClient client)
		{
			NetworkStream	stream	= client.GetStream();
			StringBuilder	text	= new StringBuilder();
			int				b;
			while ((b = stream.ReadByte()) >= 0)
			{
				text.Append((char) b);
				if (b == Message.SOH && text.ToString().Contains(Message.SOH + "10="))
					break;
			}
			if (b < 0)
			{
				client.Close();
				return;
			}
			Message			first	= Message.Parse(text.ToString());
			// Any comp ids are taken and this side's heartbeats use 30 seconds whatever the Logon
			// asks, where QuickFIX/n accepts only configured sessions and takes HeartBtInt from
			// the Logon.
			Session			session	= new Session(application, new SessionID(first.getHeaderField(56), first.getHeaderField(49)), client, false, 30);
			session.Receive(first);
		}
	}
}
