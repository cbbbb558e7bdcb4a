using System;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    /// <summary>
    /// Stores information about a server exception and about an incoming data.
    /// </summary>
    public class ClientResponseEventArgs : QUAREVIAEventArgs
    {
        private readonly IDataServerRequestData _requestData;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientResponseEventArgs"/> without specifying exception or any other data.
        /// </summary>
        public ClientResponseEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientResponseEventArgs"/> class by specifying both exception and request data.
        /// </summary>
        /// <param name="exception">Data server exception.</param>
        /// <param name="requestData">Request data.</param>
        public ClientResponseEventArgs(Exception exception, IDataServerRequestData requestData)
            : base(exception)
        {
            // Data keeps its default value on this path.
            _requestData = requestData;
        }

        /// <summary>
        /// Gets the requested data.
        /// </summary>
        public IDataServerRequestData RequestData
        {
            get { return _requestData; }
        }
    }

    /// <summary>
    /// Stores information about a server exception and about an incoming data.
    /// </summary>
    public sealed class ClientResponseEventArgs<DataType> : ClientResponseEventArgs
    {
        private readonly DataType _data;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientResponseEventArgs{DataType}"/> class by specifying data.
        /// </summary>
        /// <param name="data">Requested data.</param>
        public ClientResponseEventArgs(DataType data)
        {
            // Null is rejected, so Data is non-null when built from data. For value types this
            // check never fires.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            _data = data;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientResponseEventArgs{DataType}"/> class by specifying both exception and request data.
        /// </summary>
        /// <param name="exception">Data server exception.</param>
        /// <param name="requestData">Request data.</param>
        public ClientResponseEventArgs(Exception exception, IDataServerRequestData requestData)
            : base(exception, requestData)
        {
        }

        /// <summary>
        /// Gets a requested data.
        /// </summary>
        public DataType Data
        {
            get { return _data; }
        }
    }
}
