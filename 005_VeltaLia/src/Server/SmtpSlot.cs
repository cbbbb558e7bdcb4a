/*
 * Serves one accepted SMTP client socket. The constructor sends the greeting, then the slot reads
 * one byte at a time asynchronously into lineBuffer. A CR LF ends a command for Command, and CR LF
 * "." CR LF ends a message body for Data. Command replies to HELO, EHLO, MAIL, RCPT, RSET, QUIT
 * and DATA, checks MAIL and RCPT arguments through Parse, and sets readData on DATA. Any send or
 * receive failure ends in Close, which closes the socket and removes the slot from the server's
 * slot collection.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using VeltaLia.Cbi;

namespace VeltaLia.Server
{
	/// <summary>
	/// <para>Handles the SMTP connection</para>
	/// </summary>
	public class SmtpSlot
	{
		#region Constructor

		public SmtpSlot(SmtpServer server, Socket socket)
		{
			this.server = server;
			this.socket	= socket;
			remoteIP = socket.RemoteEndPoint.ToString();
            
			// not interested if connect is made from local computer or other port
			int ip = remoteIP.IndexOf(":");
			if (ip > 1)
				remoteIP = remoteIP.Substring(0, ip);
          
			// The greeting is sent before the first receive is armed, so the client sees the 220
			// line before any of its input is read.
			Send("220 " + Dns.GetHostName() + " Service ready\r\n");
			BeginReceive();
		}
        #endregion

        private void BeginReceive()
		{
			// Close sets socket to null, so this check is what stops the receive loop after the
			// slot has been shut down.
			if (socket == null)
				return;

			try
			{	
				// Exactly one byte is requested into currentByte, so each EndReceive call appends
				// a single byte and can test the tail of lineBuffer for a terminator.
				socket.BeginReceive(currentByte, 0, 1, SocketFlags.None, new AsyncCallback(EndReceive), null);
			}
			catch(Exception e)
			{	
                if (Globals.TraceSwitch.Order || Globals.TraceSwitch.Server)
					Trace.WriteLine("Server.SmtpSlot.BeginReceive: " + e.Message);
				Close();
			}
		}

		/// <summary>
		/// Shut down this socket slot
		/// </summary>
		public void Close()
		{
			// Send, BeginReceive and EndReceive can all reach Close on their error paths; the lock
			// serializes those calls, and a second call finds socket already null.
			lock (this)
			{
				if (socket != null)
				{
					if (socket.Connected)
						socket.Close();
				}
				socket = null;

                // The server's collection is locked while this slot is removed, and the Contains
                // check makes repeated Close calls remove nothing further.
                lock (server.SmtpSlots)
				{
                    if (server.SmtpSlots.Contains(this))
                        server.SmtpSlots.Remove(this);
				}
			}
		}

		/// <summary>
		/// Process the SMTP command
		/// See http://www.faqs.org/rfcs/rfc821.html
		/// </summary>
		private void Command(string line)
		{
            if (Globals.TraceSwitch.Server)
				Trace.WriteLine("Server.SmtpServer.Command: '" + line + "'");
			
			line = line.Trim();

			string[]	arr	= line.Split(' ');
			string		cmd	= arr[0].ToUpper().Trim(); // get the command type (first up to the first space)

			string parameters = line.Substring(cmd.Length).Trim();

			// ok, what have we got...
			switch (cmd)
			{
				case "DATA": // http://www.faqs.org/rfcs/rfc821.html - 4.1.1.  ACCEPTING MAIL [DATA]
					Send("354 Start mail input; end with <CRLF>.<CRLF>\r\n");
					// From now on EndReceive waits for CR LF "." CR LF instead of a plain CR LF,
					// and Data clears the flag once the message is handled.
					readData = true;
					break;
				case "EHLO":
					// for details, see http://www.faqs.org/rfcs/rfc1651.html
					Send("250-" + Dns.GetHostName() + " Hello [" + remoteIP + "]\r\n250-PIPELINING\r\n250-SIZE " + SmtpServer.maxMessageSize 
						+ "\r\n250-8BITMIME\r\n250-BINARYMIME\r\n250-CHUNKING\r\n250 Ok\r\n");
					break;
				case "HELO": // http://www.faqs.org/rfcs/rfc821.html - 4.1.1.  ACCEPTING MAIL [HELO]
					Send("250 " + Dns.GetHostName() + " Hello [" + remoteIP + "]\r\n");
					break;
				case "MAIL": // http://www.faqs.org/rfcs/rfc821.html - 4.1.1.  ACCEPTING MAIL [MAIL]
					//MAIL FROM:<sender> [SIZE=msgSize][BODY={7BIT |8BITMIME}]
					bool msgFrom	= false;
					long msgSize	= 0;
					string from		= "";
					// The value group takes word characters and @ . - * + = # /, with optional
					// angle brackets and spaces around it.
					string [] exps	= {	"(?<param>FROM)[\\s]{0,}:\\s{0,}<?\\s{0,}(?<value>[\\w\\@\\.\\-\\*\\+\\=\\#\\/]*)\\s{0,}>?(\\s|$)",
											"(?<param>SIZE)[\\s]{0,}=\\s{0,}(?<value>[\\w]*)(\\s|$)",
											"(?<param>BODY)[\\s]{0,}=\\s{0,}(?<value>[\\w]*)(\\s|$)"};
					// parametrs - need type or order either...
					SmtpParameter[] prms = Parse(parameters, exps);
					foreach(SmtpParameter prm in prms)
					{
						switch (prm.ParamName.ToUpper()) // http://www.faqs.org/rfcs/rfc821.html - 4.1.2. COMMAND SEMANTICS [MAIL]
						{
							case "FROM":
								msgFrom	= true;
								from	= prm.ParamValue;
								break;
							case "SIZE": // http://www.faqs.org/rfcs/rfc1870.html
								// An empty value ("SIZE=") or one Convert.ToInt64 rejects
								// ("SIZE=abc") answers 501 and leaves the command at once.
								if (prm.ParamValue.Length > 0)
								{
									try
									{
										msgSize = Convert.ToInt64(prm.ParamValue);
									}
									catch
									{
										Send("501 SIZE parameter value is invalid. Syntax:{MAIL FROM:<address> [SIZE=msgSize] [BODY=8BITMIME]}\r\n");
										return;
									}
								}
								else
								{	
									Send("501 SIZE parameter value isn't specified. Syntax:{MAIL FROM:<address> [SIZE=msgSize] [BODY=8BITMIME]}\r\n");
									return;
								}
								break;
							case "BODY": // http://www.faqs.org/rfcs/rfc1652.html
								if (prm.ParamValue.Length <= 0)
								{	
									Send("501 BODY parameter value isn't specified. Syntax:{MAIL FROM:<address> [SIZE=msgSize] [BODY=8BITMIME]}\r\n");
									return;
								}
								break;
							default:
								Send("501 Error in parameters. Syntax:{MAIL FROM:<address> [SIZE=msgSize] [BODY=8BITMIME]}\r\n");
								return;
						}
					}
					if (msgFrom)
					{
						// msgSize stays 0 when SIZE is absent, so only FROM is required; a
						// declared size equal to maxMessageSize already gets 552, since the test
						// is strictly less.
						if (msgSize < SmtpServer.maxMessageSize)
						{
							Send("250 OK <" + from + "> Sender ok\r\n");
						}
						else
						{
							Send("552 Message exceeds allowed size\r\n");
						}
					}
					else
					{
						Send("501 Required param FROM: is missing. Syntax:{MAIL FROM:<address> [SIZE=msgSize] [BODY=8BITMIME]}\r\n");
					}
					break;
				case "QUIT": // http://www.faqs.org/rfcs/rfc821.html - 4.1.1.  ACCEPTING MAIL [QUIT]
					// Bare QUIT answers 221 and closes the slot; any trailing text answers 500 and
					// keeps the session open.
					if (parameters.Length <= 0)
					{
						Send("221 Service closing transmission channel\r\n");
						Close();
					}
					else
					{
						Send("500 Syntax error. Syntax:<QUIT>\r\n");
					}
					break;
				case "RCPT": // http://www.faqs.org/rfcs/rfc821.html - 4.1.1.  ACCEPTING MAIL [RCPT]
					//With SMTP extensions //RCPT TO:<recipient> [SIZE=msgSize]
					bool msgTo	= false;
					string to	= "";
					long msgSz	= 0;
					string [] exp	= {	"(?<param>TO)[\\s]{0,}:\\s{0,}<?\\s{0,}(?<value>[\\w\\@\\.\\-\\*\\+\\=\\#\\/]*)\\s{0,}>?(\\s|$)",
										  "(?<param>SIZE)[\\s]{0,}=\\s{0,}(?<value>[\\w]*)(\\s|$)"};
					// parametrs - need type or order either...
					SmtpParameter[] prm2 = Parse(parameters, exp);
					foreach(SmtpParameter prm in prm2)
					{
						switch (prm.ParamName.ToUpper()) // http://www.faqs.org/rfcs/rfc821.html - 4.1.2. COMMAND SEMANTICS [RCPT]
						{
							case "TO":
								// "TO:<>" matches with an empty value and is rejected here, before
								// msgTo is set.
								if (prm.ParamValue.Length <= 0)
								{	
									Send("501 Recipient address isn't specified. Syntax:{RCPT TO:<address> [SIZE=msgSize]}\r\n");
									return;
								}
								to = prm.ParamValue;
								msgTo = true;
								break;
							case "SIZE": // http://www.faqs.org/rfcs/rfc1870.html
								if (prm.ParamValue.Length > 0)
								{
									try
									{
										msgSz = Convert.ToInt64(prm.ParamValue);
									}
									catch
									{
										Send("501 SIZE parameter value is invalid. Syntax:{RCPT TO:<address> [SIZE=msgSize]}\r\n");
										return;
									}
								}
								else
								{	
									Send("501 Size parameter isn't specified. Syntax:{RCPT TO:<address> [SIZE=msgSize]}\r\n");
									return;
								}
								break;
							default:
								Send("501 Error in parameters. Syntax:{RCPT TO:<address> [SIZE=msgSize]}\r\n");
								return;
						}
					}
					if (msgTo)
					{
						if (msgSz < SmtpServer.maxMessageSize)
						{
							Send("250 OK <" + to + "> Recipient ok\r\n");
						}
						else
						{
							Send("552 Message exceeds allowed size\r\n");
						}
					}
					else
					{
						Send("501 Required param TO: is missing. Syntax:<RCPT TO:{address> [SIZE=msgSize]}\r\n");
					}
					break;
				case "RSET": // http://www.faqs.org/rfcs/rfc821.html - 4.1.1.  ACCEPTING MAIL [RSET]
					if (parameters.Length <= 0)
					{
						Send("250 OK\r\n");
					}
					else
					{
						Send("500 Syntax error. Syntax:<RSET>\r\n");
					}
					break;
				default:
					// Unknown commands are logged as errors and answered with 502, but the
					// connection stays open.
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unexpected SMTP command '" + line + "'", VeltaLia.Cbi.LogLevel.Error, VeltaLia.Cbi.LogCategory.ATI));
					Send("502 Command not implemented\r\n");
					break;
			}
		}

        /// <summary>
        /// Handles the received mail
        /// </summary>
        /// <param name="data">All data retrieved by EndReceive()</param>
        private void Data(string data)
        {
            if (Globals.TraceSwitch.Order || Globals.TraceSwitch.Server)
                Trace.WriteLine("Server.SmtpSlot.Data0: " + data);

            string[] expressions = {	
                                       "(?<param>FROM)[\\s]{0,}:\\s{0,}<?\\s{0,}(?<value>[\\w\\@\\.\\-\\*\\+\\=\\#\\/]*)\\s{0,}>?(\\s|$)",
                                       "(?<param>TO)[\\s]{0,}:\\s{0,}<?\\s{0,}(?<value>[\\w\\@\\.\\-\\*\\+\\=\\#\\/]*)\\s{0,}>?(\\s|$)"
                                   };
            Match m = null;
            Regex r = null;
            string subject = "Incoming ATI mail";

            // get all headers out from data
            foreach (string expression in expressions)
            {
                // Matching ignores case, and only the first FROM and the first TO match are
                // removed from the body text.
                r = new Regex(expression, RegexOptions.IgnoreCase);
                m = r.Match(data);
                if (m.Success)
                {
                    data = data.Replace(m.ToString(), "").Trim();
                }
            }
            
            // get subject header if exists
            r = new Regex("(?<param>SUBJECT)[\\s]{0,}:\\s{0,}(?<value>.*)(\\s|$)", RegexOptions.IgnoreCase);
            m = r.Match(data);
            if (m.Success)
            {
                subject = m.Result("${value}").Trim();
                data = data.Replace(m.ToString(), "").Trim();
            }

            if (Globals.TraceSwitch.Order || Globals.TraceSwitch.Server)
                Trace.WriteLine("Server.SmtpSlot.Data1: subject='" + subject + "'");

            try
            {
                // The test is a case-insensitive substring search of the subject; a message whose
                // subject lacks the keyword is still acknowledged with 250 but not passed on.
                if (subject.ToUpper().IndexOf("TRADESTATION") >= 0)
                {
                    // ISynchronizeInvoke.Invoke runs the server's handler on the invoker's thread
                    // and waits for it. Exceptions are logged as Alert and do not stop the 250
                    // reply.
                    Globals.SynchronizeInvoke.Invoke(new Connection.WorkerArgs2(server.ProcessTradeStation), new object[] { subject, data });
                }
            }
            catch(Exception e)
            {
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on processing TradeStation mail: " + e.Message, VeltaLia.Cbi.LogLevel.Alert, VeltaLia.Cbi.LogCategory.ATI));
            }

            Send("250 OK\r\n");
            // Clearing readData switches EndReceive back to CR LF command framing for the next
            // message.
            readData = false;            
        }

		/// <summary>
		/// Invoked if data is avaliable recieved. We read until we hit a linefeed.
		/// </summary>
		private void EndReceive(IAsyncResult result)
		{	
			try
			{
				// A zero-byte read means the client closed its side, so the slot is shut down
				// without re-arming the receive.
				if (socket.EndReceive(result) == 0)
				{
					Close();
					return;
				}
				lineBuffer.Add(currentByte[0]);

                if (readData)
                {
                    // in case of MAIL the end of mail is indicated with .<CR><LF>     [SP .CRLF]
                    if ((lineBuffer.Count >= 5)
                        && ((byte)lineBuffer[lineBuffer.Count - 5] == 13) && ((byte)lineBuffer[lineBuffer.Count - 4] == 10)
                        && ((byte)lineBuffer[lineBuffer.Count - 3] == 46)
                        && ((byte)lineBuffer[lineBuffer.Count - 2] == 13) && ((byte)lineBuffer[lineBuffer.Count - 1] == 10))
                    {
                        // mail text recieved
                        byte[] cmdBytes = new byte[lineBuffer.Count - 2];
                        lineBuffer.CopyTo(0, cmdBytes, 0, lineBuffer.Count - 2);
                        Data(Encoding.Default.GetString(cmdBytes).Trim());
                        lineBuffer.Clear();
                    }
                }
                else
                {
                    // remember that telnet sends two bytes for a newline, so look for <CR><LF>
                    if ((lineBuffer.Count >= 2) && ((byte)lineBuffer[lineBuffer.Count - 2] == 13) && ((byte)lineBuffer[lineBuffer.Count - 1] == 10))
                    {
                        // howzit, a command has been recieved
                        byte[] cmdBytes = new byte[lineBuffer.Count - 2];
                        lineBuffer.CopyTo(0, cmdBytes, 0, lineBuffer.Count - 2);
                        Command(Encoding.Default.GetString(cmdBytes).Trim());
                        lineBuffer.Clear();
                    }
                }
				// The next byte is requested only after Command or Data returns; if they closed
				// the slot, BeginReceive sees the null socket and stops.
				BeginReceive();
			}
			catch (Exception e)
			{
				try 
				{ 
                    if (Globals.TraceSwitch.Order || Globals.TraceSwitch.Server)
                        Trace.WriteLine("Server.SmtpSlot.EndReceive: " + e.Message); 
				}
				catch {}
				Close();
			}
		}

		/// <summary>
		/// Parse param text
		/// </summary>
		private SmtpParameter[] Parse(string source, string[] expressions)
		{
			ArrayList l = new ArrayList();
			string s = source.Trim();

			foreach (string expression in expressions)
			{
				Regex r = new Regex(expression, RegexOptions.IgnoreCase);
				Match m = r.Match(s);
				if (m.Success)
				{
					// The name keeps the client's casing, which is why callers upper-case it
					// before switching on it.
					l.Add(new SmtpParameter(m.Result("${param}").Trim(), m.Result("${value}")));
					// Replace removes every occurrence of the matched text, not just the first
					// one, before the next expression is tried.
					s = s.Replace(m.ToString(), "").Trim();
				}
			}
			if (s.Trim().Length > 0)
				l.Add(new SmtpParameter("UNPARSED", s));

			SmtpParameter[] a = new SmtpParameter[l.Count];
			l.CopyTo(a);
			return a;
		}
        
		/// <summary>
		/// Send data to the client
		/// </summary>
		private void Send(string msg)
		{
			try
			{
				// Encoding.ASCII turns any non-ASCII character into '?', so replies that echo
				// client text stay 7-bit.
				byte [] command = Encoding.ASCII.GetBytes(msg.ToCharArray());
				int bytesSent = socket.Send(command, command.Length, SocketFlags.None);
				// A short send is treated like an exception: it is traced and the slot is closed.
				if (bytesSent != command.Length)
					throw new Exception("Failed to send " + command.Length + " bytes.");
			}
			catch (Exception e)
			{
                if (Globals.TraceSwitch.Order || Globals.TraceSwitch.Server)
					Trace.WriteLine("Server.SmtpSlot.Send: " + e.Message);
				Close();
			}
		}

		#region PrivateVars

		/// <summary>
		/// Selects the terminator EndReceive looks for. DATA sets it and Data clears it.
		/// </summary>
		private bool readData;							// data readed (DATA & BINARYMIME read)
		private string remoteIP;
        private SmtpServer server;
        private Socket socket;							// client socket
        private byte[] currentByte = new byte[1];		// used in receive (up to carriage/linefeed)
        /// <summary>
        /// Holds the boxed bytes of the current command or message, and is cleared after each one
        /// is dispatched.
        /// </summary>
        private ArrayList lineBuffer = new ArrayList();	// holder for current line being read

		#endregion
	}
}
