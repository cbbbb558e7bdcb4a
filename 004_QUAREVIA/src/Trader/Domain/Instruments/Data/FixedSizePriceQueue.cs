/*
 * Keeps the most recent prices in a fixed-capacity circular buffer. Add writes at _nextPosition
 * and overwrites the oldest slot once the buffer is full. Count stops growing at the capacity,
 * LastPrice reads the slot just before the write position, and ToArray returns the stored prices
 * oldest first.
 */
using System;

using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	internal sealed class FixedSizePriceQueue
	{
		private readonly ScaledPrice[] _queue;
		private int _nextPosition;
		private int _totalLenght;

		public FixedSizePriceQueue(int queueSize)
		{
			_queue = new ScaledPrice[queueSize];
		}

		public int Count
		{
			get { return _totalLenght; }
		}

		public ScaledPrice LastPrice
		{
			get
			{
				if(_totalLenght == 0)
					return null;
				int lastPosition = _nextPosition-1;
				if(lastPosition < 0)
					lastPosition = _queue.Length-1;
				return _queue[lastPosition];
			}
		}

		public void Add(ScaledPrice price)
		{
			_queue[_nextPosition++] = price;
			if(_nextPosition == _queue.Length)
				_nextPosition = 0;
			if(_totalLenght < _queue.Length)
				_totalLenght++;
		}

		public ScaledPrice[] ToArray()
		{
			ScaledPrice[] result = new ScaledPrice[_totalLenght];
			if(_totalLenght < _queue.Length)
				Array.Copy(_queue, result, _totalLenght);
			else 
			{
				// Example: with a full buffer of 4 and _nextPosition 1, firstLength is 3, so slots
				// 1..3 are copied first and slot 0 last, oldest to newest.
				int firstLength = _totalLenght - _nextPosition;
				Array.Copy(_queue, _nextPosition, result, 0, firstLength);
				Array.Copy(_queue, 0, result, firstLength, _totalLenght - firstLength);
			}
			return result;
		}
	}
}
