/*
 * Read-only view of one price bar: open, high, low, close, volume, time and a first-bar-of-session
 * flag.
 */
using System;

namespace VeltaLia.Data
{
	public interface IBar
	{
		double Close { get; }
		bool FirstBarOfSession { get; }
		double High { get; }
		double Low { get; }
		double Open { get; }
		DateTime Time { get; }

		string ToString();
		long Volume { get; }
	}
}
