/*
 * Stores an instrument id, a year number and an opaque byte array. The IObjectHelper indexer lets
 * Wilson.ORMapper read and write these members by name.
 */
#region Using declarations
using System;
using Wilson.ORMapper;
#endregion

// This namespace holds all data classes
namespace VeltaLia.Data
{
	internal class BarsDaily : IObjectHelper
	{

		internal string instrumentId = String.Empty;
		private byte[] bars;
		private Int32 year;

		public BarsDaily()
		{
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

		public Int32 Year
		{
			get
			{
				return this.year;
			}
			set
			{
				year = value;
			}
		}

		/// <summary>
		/// Names match case-sensitively, and the lower-case instrumentId field is reachable only
		/// through here because it has no property. Any other name throws, and the setter's casts
		/// throw if the boxed value has another type.
		/// </summary>
		public object this [string memberName]
		{
			get
			{
				switch (memberName)
				{
					case "Bars": return this.bars;
					case "instrumentId": return this.instrumentId;
					case "Year": return this.year;
					default: throw new Exception("Data.BarsDaily: Invalid Member '" + memberName + "'");
				}
			}
			set
			{
				switch (memberName)
				{
					case "Bars": this.bars = (byte[])value; break;
					case "instrumentId": this.instrumentId = (string) value; break;
					case "Year": this.year = (Int32) value; break;
					default: throw new Exception("Data.BarsDaily: Invalid Member '" + memberName + "'");
				}
			}
		}
	}
}
