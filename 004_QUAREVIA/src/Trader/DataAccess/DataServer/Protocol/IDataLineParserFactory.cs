using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
    /// <summary>Gives the parsers of the data server channels.</summary>
    [ComponentName("DataLineParserFactory")]
    public interface IDataLineParserFactory
    {
        /// <summary>The parser of the data server session's responses.</summary>
        IDataServerParser GetDataServerParser();

        /// <summary>The serialization of the security buffer session's messages.</summary>
        ISerializationFactory GetSerializationFactory();
    }
}
