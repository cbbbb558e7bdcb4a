//This file is auto-generated, please do not modify it.

using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Market.Domain.Data.Quote
{	
	/// <summary>
	/// The width constants are in bits. Changing one alters the wire format, so a new
	/// QuoteSerializationVersion is needed.
	/// </summary>
	public sealed class QuoteWidths 
	{	
	/* 
		QuoteSerializationVersion should be added when any field's width is changed

		QuoteSerializationVersion[0]: initial serialization

		QuoteSerializationVersion[1]: corrected timestamp for daily special message	

		QuoteSerializationVersion[2]: corrected timestamp for daily special message round 2

		QuoteSerializationVersion[3]: corrected UTC to local conversion for daily special message
   */ 
	public QuoteWidths()
	{
	}
	
	 /// <summary>
	 /// Every optional field id is written in this many bits ahead of its value.
	 /// </summary>
	 public static byte FIELD_ID = 8; 
    public static readonly int REBROADCAST_CLASS = 2; 
    public static byte FIELD_EXIST = 1; 
    public static readonly int LINE_TYPE = 3; 
    public static readonly int SALES_PROPERTY = 2; 
    public static readonly int MARKET_CONDITION = 3; 
    public static readonly int MARKET_PROPERTY = 3; 
    public static readonly int SALES_SUB_PROPERTY = 3; 
    public static readonly int WORKUP_DIRECTION_TYPE_FIELD = 1; 
    public static readonly int WORKUP_STATE_TYPE_FIELD = 3; 
    public static readonly int WORKUP_IDS_TYPE_FIELD = 3; 
}
}
