using System;
using System.Runtime.CompilerServices;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Data.Quote
{
	/// <summary>
	/// The QPCorrection class represents Quotes and Order Publisher correction data.
	/// </summary>
	public class QPCorrection : ITimeSeriesData
	{
		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="utcDateTime">Time in UTC representing the correction time.</param>
		public QPCorrection(DateTime utcDateTime)
		{
			// Only this constructor truncates the time; the UtcDateTime setter stores the value as
			// given.
			_utcDateTime = TimeUtilities.Truncate(utcDateTime);
		}

		/// <summary>
		/// Creates an instance of this class from a serialized binary stream.
		/// </summary>
		/// <param name="serializationVersion">Version of serialization for the CarrayAdapter.</param>
		/// <param name="reader">The BitReader to read serialization data from.</param>
		public QPCorrection(byte serializationVersion, IBitReader reader)
		{
			// Fields are read in the same order Serialize writes them, so both methods must change
			// together.
			Deserialize(serializationVersion, reader);
		}
		
		/// <summary>
		/// Creates an instance of this class as a shallow copy of the source.
		/// </summary>
		/// <param name="copy"></param>
		public QPCorrection(QPCorrection copy)
		{
			_correctedQuoteTime = copy._correctedQuoteTime;
			_correctionOperationType = copy._correctionOperationType;
			_correctionQuoteType = copy._correctionQuoteType;
			// Any quote type other than Trade is cast to BestBidAsk here, so a null or differently
			// typed CorrectionData throws an InvalidCastException.
			if (_correctionQuoteType == CorrectionQuoteType.Trade)
			{
				// The correction data is copied through its copy constructor, so the new instance
				// does not share it with the source.
				_correctionData = new Trade((Trade)copy._correctionData);
			}
			else
			{
				_correctionData = new BestBidAsk((BestBidAsk)copy._correctionData);	
			}
			_utcDateTime = copy._utcDateTime;
			_exchangeSequenceNumber = copy._exchangeSequenceNumber;
		}
			        
        #region Properties
        /// <summary>
        /// Gets or sets the original (incorrect) time of the correction.
        /// </summary>
        public DateTime CorrectedQuoteTime 
        {
        	get
        	{
        		return _correctedQuoteTime;	
        	}
        	set
        	{
        		_correctedQuoteTime = value;	
        	}
        }
        
        /// <summary>
		/// Gets or sets the instance of <see cref="TradeBase"/> 
		/// representing the corrected quote or trade.
		/// </summary>
		public TradeBase CorrectionData
		{
			get
			{
				return _correctionData;	
			}
			set
			{
				_correctionData = value;	
			}
		}
		
		/// <summary>
		/// Gets or sets the type correction operation: deletion, insertion, or revision.		/// </summary>
		public CorrectionOperationType CorrectionOperationType
		{
			get
			{
				return _correctionOperationType;	
			}
			set
			{
				_correctionOperationType = value;	
			}
		}

        /// <summary>
		/// Gets or sets the type of <see cref="QuoteBase"/> that 
		/// was corrected.
		/// </summary>
		public CorrectionQuoteType CorrectionQuoteType
		{
			get
			{
				return _correctionQuoteType;	
			}
			set
			{
				_correctionQuoteType = value;	
			}
		}
		
		/// <summary>
		/// Gets or sets the exchange sequence number of the quote.
		/// </summary>
		public ushort ExchangeSequenceNumber
		{
			get
			{
				return _exchangeSequenceNumber;	
			}
			set
			{
				_exchangeSequenceNumber = value;	
			}
		}
		
		/// <summary>
		/// Gets or sets the UTC time of the correction.
		/// </summary>
		public DateTime UtcDateTime
		{
			get
			{
				return _utcDateTime;	
			}
			set
			{
				_utcDateTime = value;
			}
		}			        	
		#endregion
                
        #region private variables
		private const ushort USHORT_BITS = 16;
		private const ushort CORRECTIONOPERATIONTYPE_BITS = 3;
        private DateTime _correctedQuoteTime;
        private TradeBase _correctionData;
        private DateTime _utcDateTime;
        private CorrectionOperationType _correctionOperationType;
        private CorrectionQuoteType _correctionQuoteType;
        private ushort _exchangeSequenceNumber;
	
        #endregion

        #region ISerializable Members

        /// <summary>
        /// Method to correctly serialize the message in a binary format.
        /// </summary>
        public IBitWriter Serialize(byte version)
        {
			IBitWriter targetWriter = new BitWriter();
			// Field order is the wire format: time, sequence number, corrected time, optional type
			// and data, then a 3-bit operation type.
			targetWriter.WriteQUAREVIADateTime(_utcDateTime);
			targetWriter.WriteUInt(_exchangeSequenceNumber, USHORT_BITS); 
			targetWriter.WriteQUAREVIADateTime(_correctedQuoteTime);
			// When there is no correction data, an unrecognised type byte is written and no
			// counted array, so Deserialize leaves the data unset and stays in step.
			if (_correctionData != null)
			{
				targetWriter.WriteByte((byte)_correctionQuoteType);
				// The nested record is written as a counted byte array so the reader can hand it a
				// bounded sub-reader.
				targetWriter.WriteCountedByteArray(_correctionData.Serialize(version).Bytes);
			}
			else
			{
				targetWriter.WriteByte(byte.MaxValue);
			}
			// The operation type value must fit in 3 bits (0 to 7).
			targetWriter.WriteUInt((uint)_correctionOperationType, CORRECTIONOPERATIONTYPE_BITS); 
            return targetWriter;            
        }

        /// <summary>
        /// Method to deserialize the message from a string of binary data.
        /// </summary>
        public void Deserialize(byte version, IBitReader reader)
        {
			_utcDateTime = reader.ReadQUAREVIADateTime();
			_exchangeSequenceNumber = (ushort)reader.ReadUInt(USHORT_BITS); 
			_correctedQuoteTime = reader.ReadQUAREVIADateTime();
			// An unrecognised type byte leaves _correctionData unset and consumes no nested bytes.
			_correctionQuoteType = (CorrectionQuoteType) reader.ReadByte();
			if (_correctionQuoteType == CorrectionQuoteType.Trade)
			{
				_correctionData = new Trade(version, reader.GetCountedReader());				
			}
			else if (_correctionQuoteType == CorrectionQuoteType.Bba)
			{
				_correctionData = new BestBidAsk(version, reader.GetCountedReader());
			}
			_correctionOperationType = (CorrectionOperationType)reader.ReadUInt(CORRECTIONOPERATIONTYPE_BITS);
        }

        #endregion  
          
        #region IComparable Members
		/// <summary>
		/// The implementation method of IComparable interface. Compares the message to the specified object and sorts by time.
		/// </summary>
		public int CompareTo(object obj)
		{
			int timeCompare = TimeSeriesDataComparer.Compare(this, obj);
			// Records at equal times are ordered by exchange sequence number. A non-QPCorrection
			// at the same time compares as equal.
			if (timeCompare != 0)
			{
				return timeCompare;
			}

			QPCorrection qpCorrection = obj as QPCorrection;
			if(qpCorrection != null)
			{
				// A lower sequence number sorts first, e.g. 5 before 9. The values are compared as
				// ushort, so a sequence that wraps past 65535 back to 0 sorts before the higher
				// numbers.
				if (qpCorrection._exchangeSequenceNumber > this._exchangeSequenceNumber)
				{
					return -1;
				}
				else if (qpCorrection._exchangeSequenceNumber < this._exchangeSequenceNumber)
				{
					return 1;
				}    
			}
			return 0;
		}
		#endregion

        
        
    }    
}
