namespace VeltaLia.Data
{
	/// <summary>
	/// Storage of 16 bars of a MemBars series: the encoded bytes (layout in MemBars) and the tick
	/// size their prices are counted in.
	/// </summary>
	internal class Chunk
	{
		internal byte[]		buf;
		private double		tickSize;

		internal Chunk(int size, double tickSize)
		{
			buf				= new byte[size];
			this.tickSize	= tickSize;
		}

		internal double TickSize { get { return tickSize; } }
	}
}
