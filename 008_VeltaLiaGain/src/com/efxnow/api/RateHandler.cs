/*
 * Keeps one text connection to the rates server and turns its rate lines into bid, ask and last
 * events on the adapter's connection. Connect tries each host in turn, authenticates, subscribes
 * every symbol recorded so far and starts a background thread that runs Read. Client and writer
 * are shared with that thread and are changed only under a lock on this object. Disconnect clears
 * them, and that is how Read tells a deliberate close from a lost connection.
 */
#region Using declarations
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Gain.com.efxnow.api
{
    /// <summary>
    /// The rate stream: a text connection to the rates server, opened with the key that
    /// GetRatesServerAuth gives. It sends "AUTH key" and "SUBSCRIBE symbol" lines; the server answers
    /// "OK" or "ERR text", then sends "RATE symbol bid ask" for the symbols subscribed, and "DEAL"
    /// when a deal of the account is done. Rates go to the connection's market data streams as bid,
    /// ask and last (the bid).
    /// </summary>
    internal class RateHandler
    {
        private GainAdapter		adapter;
        private TcpClient		client;
        private string[]		hosts;
        private string			key;
        private int				port;
        private Hashtable		symbols		= new Hashtable(); // Gain symbol -> Instrument
        private StreamWriter	writer;

        internal RateHandler(GainAdapter adapter, string[] hosts, int port, string key)
        {
            this.adapter	= adapter;
            this.hosts		= hosts;
            this.port		= port;
            this.key		= key;
        }

        public void addSymbol(Instrument instrument)
        {
            string symbol = instrument.MasterInstrument.GetProviderName(Provider.Gain);
            lock (this)
            {
                // Adding the same symbol again replaces its instrument and, when connected,
                // subscribes to it again. Without a writer the symbol is only kept for Connect to
                // subscribe.
                symbols[symbol] = instrument;
                if (writer != null)
                    writer.WriteLine("SUBSCRIBE " + symbol);
            }
        }

        /// <summary>
        /// Connects to the first rates host that takes the key; does nothing when connected.
        /// </summary>
        public void Connect()
        {
            StreamReader reader;
            lock (this)
            {
                if (client != null)
                    return;
                Exception error = null;
                // The first host that accepts a TCP connection is used; when none does, only the
                // last failure's message is reported.
                foreach (string host in hosts)
                {
                    try
                    {
                        client = new TcpClient(host, port);
                        break;
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                }
                if (client == null)
                    throw new Exception("Unable to connect to the Gain rates server: " + (error == null ? "no host" : error.Message));

                reader = new StreamReader(client.GetStream());
                writer = new StreamWriter(client.GetStream());
                // AutoFlush sends each line at once, which is needed because the AUTH reply is
                // awaited right after.
                writer.AutoFlush = true;
                writer.WriteLine("AUTH " + key);
                // The reply is read while holding the lock, so addSymbol and Disconnect wait until
                // it arrives.
                string reply = reader.ReadLine();
                if (reply != "OK")
                {
                    // Monitor locks are reentrant, so Disconnect can take the lock already held
                    // here.
                    Disconnect();
                    throw new Exception("Gain rates server refused the key: " + reply);
                }
                foreach (string symbol in symbols.Keys)
                    writer.WriteLine("SUBSCRIBE " + symbol);
            }
            // The thread starts after the lock is released, and the reader goes in as its
            // argument.
            Thread thread = new Thread(new ParameterizedThreadStart(Read));
            thread.IsBackground = true;
            thread.Start(reader);
            adapter.OnRateHandlerConnected();
        }

        public void Disconnect()
        {
            lock (this)
            {
                if (client != null)
                    client.Close();
                client = null;
                writer = null;
            }
        }

        private void Read(object arg)
        {
            StreamReader reader = (StreamReader) arg;
            string line;
            try
            {
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split(' ');
                    // RATE lines with fewer than four parts, and symbols missing from the map, are
                    // skipped.
                    if (parts[0] == "RATE" && parts.Length >= 4)
                    {
                        Instrument instrument;
                        lock (this)
                            instrument = (Instrument) symbols[parts[1]];
                        if (instrument == null)
                            continue;
                        MarketData	marketData	= adapter.Connection.MarketDataStreams[instrument];
                        double		bid			= double.Parse(parts[2], CultureInfo.InvariantCulture);
                        double		ask			= double.Parse(parts[3], CultureInfo.InvariantCulture);
                        // The events carry the connection's clock rather than a server time, with
                        // a volume of 0, and last repeats the bid.
                        DateTime	now			= adapter.Connection.Now;
                        adapter.Connection.ProcessEventArgs(new MarketDataEventArgs(marketData, ErrorCode.NoError, string.Empty, MarketDataType.Bid, bid, 0, now));
                        adapter.Connection.ProcessEventArgs(new MarketDataEventArgs(marketData, ErrorCode.NoError, string.Empty, MarketDataType.Ask, ask, 0, now));
                        adapter.Connection.ProcessEventArgs(new MarketDataEventArgs(marketData, ErrorCode.NoError, string.Empty, MarketDataType.Last, bid, 0, now));
                    }
                    else if (parts[0] == "DEAL")
                        adapter.OnRateServiceDeal();
                    else if (parts[0] == "ERR")
                        Trace.WriteLine("Gain rates server: " + line);
                }
            }
            catch (Exception e)
            {
                // A number that does not parse or a socket error ends the loop here, the same way
                // the stream closing does.
                Trace.WriteLine("Gain rates server: " + e.Message);
            }
            bool lost;
            // client is null only after Disconnect has run, so a client that is still set means
            // the stream closed from the other side.
            lock (this)
                lost = client != null;
            if (lost)
            {
                Disconnect();
                adapter.SetConnectionStatus(ErrorCode.ServerConnectionIsBroken, "Gain rates server closed the connection", ConnectionStatus.ConnectionLost);
            }
        }
    }
}
