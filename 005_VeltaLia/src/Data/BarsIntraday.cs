/*
 * Stores one dated record for an instrument: an opaque byte array, a tick flag, single O, H, L and
 * C doubles, and an Int32 V. Each is exposed as a property and through a name-keyed IObjectHelper
 * indexer that Wilson.ORMapper uses to get and set members.
 */
#region Using declarations
using System;
using Wilson.ORMapper;
#endregion

// This namespace holds all data classes
namespace VeltaLia.Data
{
	internal class BarsIntraday : IObjectHelper
	{

		/// <summary>
		/// Has no property, so outside this assembly it is set and read only through the indexer
		/// key "instrumentId".
		/// </summary>
		internal string instrumentId = String.Empty;
		private DateTime date;
		private byte[] bars;
		private Boolean tick;
		private Double o, h, l, c;
		/// <summary>
		/// V is an Int32, while Bar.Volume is a long, so a volume above Int32.MaxValue cannot be
		/// stored here.
		/// </summary>
		private Int32 v;

		public BarsIntraday()
		{
		}

		public DateTime Date
		{
			get
			{
				return this.date;
			}
			set
			{
				date = value;
			}
		}

		public byte[] Bars
		{
			get
			{
				return this.bars;
			}
			set
			{
				bars = value;
			}
		}

		public Boolean Tick
		{
			get
			{
				return this.tick;
			}
			set
			{
				tick = value;
			}
		}

		public Double O
		{
			get
			{
				return this.o;
			}
			set
			{
				o = value;
			}
		}

		public Double H
		{
			get
			{
				return this.h;
			}
			set
			{
				h = value;
			}
		}

		public Double L
		{
			get
			{
				return this.l;
			}
			set
			{
				l = value;
			}
		}

		public Double C
		{
			get
			{
				return this.c;
			}
			set
			{
				c = value;
			}
		}

		public Int32 V
		{
			get
			{
				return this.v;
			}
			set
			{
				v = value;
			}
		}

		/// <summary>
		/// Keys are case-sensitive and must match the listed names exactly; any other key throws.
		/// </summary>
		public object this [string memberName]
		{
			get
			{
				switch (memberName)
				{
					case "Date": return this.date;
					case "instrumentId": return this.instrumentId;
					case "Bars": return this.bars;
					case "Tick": return this.tick;
					case "O": return this.o;
					case "H": return this.h;
					case "L": return this.l;
					case "C": return this.c;
					case "V": return this.v;
					default: throw new Exception("Data.BarsIntraday: Invalid Member '" + memberName + "'");
				}
			}
			set
			{
				switch (memberName)
				{
					// These are unboxing casts, so the boxed type must match exactly. For example,
					// a boxed Int64 for "V" or a Single for "O" throws InvalidCastException
					// instead of being converted.
					case "Date": this.date = (DateTime) value; break;
					case "instrumentId": this.instrumentId = (string) value; break;
					case "Bars": this.bars = (byte[])value; break;
					case "Tick": this.tick = (Boolean) value; break;
					case "O": this.o = (Double) value; break;
					case "H": this.h = (Double) value; break;
					case "L": this.l = (Double) value; break;
					case "C": this.c = (Double) value; break;
					case "V": this.v = (Int32) value; break;
					default: throw new Exception("Data.BarsIntraday: Invalid Member '" + memberName + "'");
				}
			}
		}
	}
}
