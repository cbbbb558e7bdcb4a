/*
 * Series of timestamps read by bars ago, with a count.
 */
using System;

namespace VeltaLia.Data
{
	public interface ITimeSeries
	{
		int Count { get; }
		DateTime this[int barsAgo] { get;  }
	}
}
