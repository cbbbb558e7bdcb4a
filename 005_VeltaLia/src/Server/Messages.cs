/*
 * Defines the request and reply messages of the data server protocol as INTSerializable classes.
 * Each class has an internal constructor that reads its fields from Bytes in exactly the order
 * Serialize writes them, and a public constructor for the sending side. The version is kept on the
 * object but never written. BarsRequest asks for bars or a replay day, and the server answers with
 * BarsReply messages that Send streams file by file over the slot's socket. The authenticate,
 * heartbeat and abort messages carry one field each.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using ICSharpCode.SharpZipLib.Zip;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Server
{
	/// <summary>
	/// The messages the data server (Slot) and its client (Client) exchange. Each goes on the wire
	/// as a 4-byte length followed by Bytes.WriteSerializable.
	/// </summary>
	public abstract class Reply : INTSerializable
	{
		private ErrorCode	error;
		private int			id;
		private string		nativeError;
		private int			version;

		/// <summary>
		/// Reads the header shared by every reply: id, error code as an int, then the native error
		/// text. Subclass constructors read their own fields after this.
		/// </summary>
		protected Reply(Bytes bytes, int version)
		{
			this.version	= version;
			id				= bytes.ReadInt32();
			error			= (ErrorCode) bytes.ReadInt32();
			nativeError		= bytes.ReadString();
		}

		protected Reply(int version, int id, ErrorCode error, string nativeError)
		{
			this.version		= version;
			this.id				= id;
			this.error			= error;
			this.nativeError	= nativeError;
		}

		public abstract ClassId ClassId { get; }

		public ErrorCode Error { get { return error; } }

		public int Id { get { return id; } }

		public string NativeError { get { return nativeError; } }

		/// <summary>
		/// Writes the header in the order the reading constructor expects, so overrides must call
		/// this first. The version argument is not used.
		/// </summary>
		public virtual void Serialize(Bytes bytes, int version)
		{
			bytes.Write(id);
			bytes.Write((int) error);
			bytes.Write(nativeError);
		}

		public int Version
		{
			get { return version; }
			set { version = value; }
		}
	}

	/// <summary>
	/// Historical bars (PeriodType/MarketDataType/From/To) or a day of market replay data (L1Replay/L2Replay).
	/// </summary>
	public class BarsRequest : INTSerializable
	{
		private DateTime		from;
		private int				id;
		private Instrument		instrument;
		private bool			l1Replay;
		private bool			l2Replay;
		private MarketDataType	marketDataType		= MarketDataType.Last;
		private PeriodType		periodType			= PeriodType.Tick;
		private DateTime		to;
		private int				version;

		/// <summary>
		/// Field order mirrors Serialize: id, instrument name, period type, market data type, from,
		/// to, then the L1 and L2 flags.
		/// </summary>
		internal BarsRequest(Bytes bytes, int version)
		{
			this.version	= version;
			id				= bytes.ReadInt32();
			instrument		= Instrument.GetObject(bytes.ReadString());
			periodType		= (PeriodType) bytes.ReadInt32();
			marketDataType	= (MarketDataType) bytes.ReadInt32();
			from			= bytes.ReadDateTime();
			to				= bytes.ReadDateTime();
			l1Replay		= bytes.ReadBoolean();
			l2Replay		= bytes.ReadBoolean();
		}

		public BarsRequest(int version, int id, Instrument instrument, PeriodType periodType, MarketDataType marketDataType, DateTime from, DateTime to)
		{
			this.version		= version;
			this.id				= id;
			this.instrument		= instrument;
			this.periodType		= periodType;
			this.marketDataType	= marketDataType;
			this.from			= from;
			this.to				= to;
		}

		/// <summary>
		/// For a replay day, From and To hold the same date, and period and market data type keep
		/// their defaults, Tick and Last.
		/// </summary>
		public BarsRequest(int version, int id, Instrument instrument, DateTime date, bool l1Replay, bool l2Replay)
		{
			this.version	= version;
			this.id			= id;
			this.instrument	= instrument;
			this.from		= date;
			this.to			= date;
			this.l1Replay	= l1Replay;
			this.l2Replay	= l2Replay;
		}

		public ClassId ClassId					{ get { return ClassId.BarsRequest; } }
		public DateTime From					{ get { return from; } }
		public int Id							{ get { return id; } }
		public Instrument Instrument			{ get { return instrument; } }
		public bool L1Replay					{ get { return l1Replay; } }
		public bool L2Replay					{ get { return l2Replay; } }
		public MarketDataType MarketDataType	{ get { return marketDataType; } }
		public PeriodType PeriodType			{ get { return periodType; } }
		public DateTime To						{ get { return to; } }
		public int Version						{ get { return version; } set { version = value; } }

		public void Serialize(Bytes bytes, int version)
		{
			bytes.Write(id);
			// A missing instrument travels as an empty string.
			bytes.Write(instrument == null ? string.Empty : instrument.FullName);
			bytes.Write((int) periodType);
			bytes.Write((int) marketDataType);
			bytes.Write(from);
			bytes.Write(to);
			bytes.Write(l1Replay);
			bytes.Write(l2Replay);
		}
	}

	/// <summary>
	/// Answer to a BarsRequest: one reply per data file, the last one flagged Last. Zipped files
	/// travel zipped and are unpacked on reading; Data comes in 8192-byte blocks, as the .ntd
	/// reader (BarsBytes.FromBytes) expects.
	/// </summary>
	public class BarsReply : Reply
	{
		private const int	BlockSize	= 8192;

		/// <summary>
		/// Empty by default, so a reply built with the public error constructor has no data. last
		/// also defaults to true, so such a reply is marked Last.
		/// </summary>
		private byte[][]	data		= new byte[0][];
		private int			dataLength;
		private ArrayList	files		= new ArrayList();
		private DateTime	heartBeat;
		private bool		last		= true;
		private byte[]		raw;
		private bool		replay;
		private BarsRequest	request;
		private bool		zipped;

		internal BarsReply(Bytes bytes, int version) : base(bytes, version)
		{
			last		= bytes.ReadBoolean();
			zipped		= bytes.ReadBoolean();
			// Wire layout after the header: Last flag, zipped flag, byte count, then the bytes.
			raw			= new byte[bytes.ReadInt32()];
			for (int i = 0; i < raw.Length; i++)
				raw[i] = bytes.ReadByte();

			if (zipped)
			{
				using (ZipInputStream zip = new ZipInputStream(new MemoryStream(raw)))
				using (MemoryStream unzipped = new MemoryStream())
				{
					// Only the first zip entry is read, and its unpacked bytes replace raw.
					zip.GetNextEntry();
					zip.CopyTo(unzipped);
					raw = unzipped.ToArray();
				}
			}

			dataLength	= raw.Length;
			// Rounds up to whole blocks. Example: 20000 bytes give (20000 + 8191) / 8192 = 3
			// blocks of 8192, 8192 and 3616 bytes. Zero bytes give no blocks.
			data		= new byte[(dataLength + BlockSize - 1) / BlockSize][];
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = new byte[Math.Min(BlockSize, dataLength - i * BlockSize)];
				Array.Copy(raw, i * BlockSize, data[i], 0, data[i].Length);
			}
		}

		/// <summary>An empty (last) reply, with or without an error.</summary>
		public BarsReply(int version, int id, ErrorCode error, string nativeError) : base(version, id, error, nativeError)
		{}

		/// <summary>Reply that Send turns into one message per file.</summary>
		internal BarsReply(int version, BarsRequest request, DateTime heartBeat, ErrorCode error, string nativeError, ArrayList files, bool replay)
			: base(version, request.Id, error, nativeError)
		{
			this.files		= files;
			this.heartBeat	= heartBeat;
			this.replay		= replay;
			this.request	= request;
		}

		private BarsReply(int version, int id, byte[] raw, bool zipped, bool last) : base(version, id, ErrorCode.NoError, string.Empty)
		{
			this.raw	= raw;
			this.zipped	= zipped;
			this.last	= last;
		}

		public override ClassId ClassId { get { return ClassId.BarsReply; } }

		public byte[][] Data { get { return data; } }

		public int DataLength { get { return dataLength; } }

		public bool Last { get { return last; } }

		/// <summary>
		/// Sends the files one message each, waiting for every send to finish; stops when the
		/// client aborts the request.
		/// </summary>
		internal void Send(Slot slot)
		{
			// Aborted is checked before each file, so an abort ends the stream between files, not
			// in the middle of one.
			for (int i = 0; i < files.Count && !slot.Aborted; i++)
			{
				string fileName = (string) files[i];
				byte[] content;
				// Holds the DataServer lock for replay or bars files while reading. The file is
				// opened with FileShare.ReadWrite so another open handle does not block the read.
				lock (replay ? DataServer.syncReplayFiles : DataServer.syncBarsBytesFiles)
					using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						content = new byte[stream.Length];
						int read = 0;
						while (read < content.Length)
							read += stream.Read(content, read, content.Length - read);
					}

				Bytes bytes = new Bytes();
				// Writes a 4-byte placeholder, serializes the message after it, then overwrites
				// the placeholder with the length of what follows. A 104-byte buffer gets the
				// prefix 100.
				bytes.Write(0);
				// Each file goes out as its own reply with the request's id. A .zip extension
				// marks it as zipped, and only the last file carries Last.
				bytes.WriteSerializable(new BarsReply(Version, Id, content, fileName.EndsWith(".zip"), i == files.Count - 1));
				BitConverter.GetBytes(bytes.OutLength - 4).CopyTo(bytes.Out, 0);

				for (int sent = 0; sent < bytes.OutLength; )
					sent += slot.Socket.Send(bytes.Out, sent, bytes.OutLength - sent, SocketFlags.None);
			}
		}

		public override void Serialize(Bytes bytes, int version)
		{
			base.Serialize(bytes, version);
			bytes.Write(last);
			bytes.Write(zipped);
			// A reply without raw bytes writes a length of 0, which the reading constructor turns
			// into empty Data.
			bytes.Write(raw == null ? 0 : raw.Length);
			if (raw != null)
				bytes.Write(raw);
		}
	}

	/// <summary>Sent by the server on connect; the client checks its Key and answers with an AuthenticateReply.</summary>
	public class AuthenticateRequest : INTSerializable
	{
		private string	key;
		private int		version;

		internal AuthenticateRequest(Bytes bytes, int version)
		{
			this.version	= version;
			key				= bytes.ReadString();
		}

		public AuthenticateRequest(int version)
		{
			this.version	= version;
			// The key is the product name plus " data server", and Serialize writes only this key.
			key				= Cbi.Globals.ProductName + " data server";
		}

		public ClassId ClassId	{ get { return ClassId.AuthenticateRequest; } }
		public string Key		{ get { return key; } }
		public int Version		{ get { return version; } set { version = value; } }

		public void Serialize(Bytes bytes, int version)
		{
			bytes.Write(key);
		}
	}

	/// <summary>The client's licence id, which the server checks against its licence list.</summary>
	public class AuthenticateReply : INTSerializable
	{
		private string	license;
		private int		version;

		internal AuthenticateReply(Bytes bytes, int version)
		{
			this.version	= version;
			license			= bytes.ReadString();
		}

		public AuthenticateReply(int version, string license)
		{
			this.version	= version;
			this.license	= license;
		}

		public ClassId ClassId	{ get { return ClassId.AuthenticateReply; } }
		public string License	{ get { return license; } }
		public int Version		{ get { return version; } set { version = value; } }

		public void Serialize(Bytes bytes, int version)
		{
			bytes.Write(license);
		}
	}

	/// <summary>
	/// Carries only a sequence number on the wire. The version is not written.
	/// </summary>
	public class HeartBeatRequest : INTSerializable
	{
		private int	sequence;
		private int	version;

		internal HeartBeatRequest(Bytes bytes, int version)
		{
			this.version	= version;
			sequence		= bytes.ReadInt32();
		}

		public HeartBeatRequest(int version, int sequence)
		{
			this.version	= version;
			this.sequence	= sequence;
		}

		public ClassId ClassId	{ get { return ClassId.HeartBeatRequest; } }
		public int Sequence		{ get { return sequence; } }
		public int Version		{ get { return version; } set { version = value; } }

		public void Serialize(Bytes bytes, int version)
		{
			bytes.Write(sequence);
		}
	}

	/// <summary>
	/// Carries only a sequence number on the wire. The version is not written.
	/// </summary>
	public class HeartBeatReply : INTSerializable
	{
		private int	sequence;
		private int	version;

		internal HeartBeatReply(Bytes bytes, int version)
		{
			this.version	= version;
			sequence		= bytes.ReadInt32();
		}

		public HeartBeatReply(int version, int sequence)
		{
			this.version	= version;
			this.sequence	= sequence;
		}

		public ClassId ClassId	{ get { return ClassId.HeartBeatReply; } }
		public int Sequence		{ get { return sequence; } }
		public int Version		{ get { return version; } set { version = value; } }

		public void Serialize(Bytes bytes, int version)
		{
			bytes.Write(sequence);
		}
	}

	/// <summary>Cancels the request with the given id.</summary>
	public class AbortRequest : INTSerializable
	{
		private int	id;
		private int	version;

		internal AbortRequest(Bytes bytes, int version)
		{
			this.version	= version;
			id				= bytes.ReadInt32();
		}

		public AbortRequest(int version, int id)
		{
			this.version	= version;
			this.id			= id;
		}

		public ClassId ClassId	{ get { return ClassId.AbortRequest; } }
		public int Id			{ get { return id; } }
		public int Version		{ get { return version; } set { version = value; } }

		public void Serialize(Bytes bytes, int version)
		{
			bytes.Write(id);
		}
	}
}
