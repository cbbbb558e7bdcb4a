using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Queries
{
    /// <summary>
    /// Provides common functionality for query implementations.
    /// </summary>
    /// <typeparam name="TItem"></typeparam>
    public abstract class QueryBase<TItem>
    {
        #region Fields

        /// <summary>
        /// Query message sent to the gateway.
        /// </summary>
        protected readonly C2SQueryMessage Message;

        /// <summary>
        /// Null when there are no linked queries, and null again once completion has been reported.
        /// </summary>
        private List<QueryBase<TItem>> _linkedQueries;

        /// <summary>
        /// Set once any chunk of the response carries an error code.
        /// </summary>
        private bool _responseFailed;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryBase&lt;TItem&gt;"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        protected QueryBase(C2SQueryMessage message, List<QueryBase<TItem>> linkedQueries)
        {
            // The name passed in the check differs from the parameter name.
            QUAREVIAUtils.VerifyArgumentNotNull(message, "queryMessage");
            Message = message;

            // A null or empty list leaves the query with no dependencies, so completion depends
            // only on its own response.
            if (!linkedQueries.IsNullOrEmpty())
            {
                _linkedQueries = linkedQueries;
                foreach (QueryBase<TItem> q in _linkedQueries)
                {
                    // Any linked query finishing re-evaluates this one, so completion is reported
                    // only when every linked query is done as well.
                    q.QueryCompleted += processQueryCompleted;
                }
            }
        }

        /// <summary>
        /// Use for querys that don't return any data to be requested. For example OrderBook s and Instruments are loaded on
        /// startup in the system so this returns true right away as the 'response was successful with no data required' 
        /// </summary>
        protected void SetNoDataRequired()
        {
            // Marks the query complete without waiting for a gateway response. Linked queries
            // still have to finish before DataComplete is true.
            ResponseReceived = true;
            ResponseSuccessful = true;
        }

        private void processQueryCompleted()
        {
            // Unsubscribing first means this query reports completion once through its linked
            // queries. A later gateway response can still raise the event again.
            if (DataComplete)
            {
                unsubscribeFromLinkedQueries();
                ComponentHome<ILogger>.GetComponent().Debug("OrderBook: QueryCompleted " + Message.MessageId);
                // A local copy is taken so that a handler unsubscribing concurrently cannot null
                // out the event between the check and the call.
                var temp = QueryCompleted;
                if (temp != null)
                    temp();
            }
        }

        private void unsubscribeFromLinkedQueries()
        {
            if (_linkedQueries == null)
                return;
            foreach (QueryBase<TItem> q in _linkedQueries)
            {
                q.QueryCompleted -= processQueryCompleted;
            }
            // Once completed, linked queries are no longer consulted, so DataComplete then depends
            // only on this query's own flags.
            _linkedQueries.Clear();
            _linkedQueries = null;
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets a value indicating whether response was received; otherwise, <c>false</c>.
        /// </summary>
        public bool ResponseReceived { get; private set; }

        /// <summary>
        /// Gets a value indicating whether response was successful; otherwise, <c>false</c>.
        /// </summary>
        public bool ResponseSuccessful { get; private set; }

        /// <summary>
        /// Gets a value indicating whether data complete for this instance.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if data complete; otherwise, <c>false</c>.
        /// </value>
        public bool DataComplete
        {
            [DebuggerStepThrough]
            get
            {
                return ResponseReceived && ResponseSuccessful && areLinkedQueriesCompleted();
            }
        }

        private bool areLinkedQueriesCompleted()
        {
            if (_linkedQueries != null)
                return _linkedQueries.All(q => q.DataComplete);
            return true;
        }

        /// <summary>
        /// Gets the query GUID.
        /// </summary>
        /// <value>The query GUID.</value>
        public Guid QueryGuid
        {
            [DebuggerStepThrough]
            get { return Message.MessageId; }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Occurs when query completed.
        /// </summary>
        public event Action QueryCompleted;

        #endregion Events

        #region Methods
        /// <summary>
        /// Applies the query response.
        /// </summary>
        /// <param name="queryResponseMessage">The query response message.</param>
        public void ApplyQueryResponse(S2CQueryResponse queryResponseMessage)
        {
            // Earlier chunks reset this to false, so a query counts as received only after its
            // last chunk.
            ResponseReceived = queryResponseMessage.IsLastChunk();
            // Int32.MinValue means no error. Any other code marks the whole query as failed, even
            // on an intermediate chunk.
            _responseFailed |= queryResponseMessage.ErrorCode != Int32.MinValue;
            ResponseSuccessful = !_responseFailed;
            if (queryResponseMessage.ErrorCode != Int32.MinValue)
            {
                ComponentHome<ILogger>.GetComponent().Error(string.Format("Gateway query error for message {0}, error {1}: {2}",
                    queryResponseMessage.MessageId, queryResponseMessage.ErrorCode, queryResponseMessage.FailureMessage));
            }

            processQueryCompleted();
        }

        #endregion Methods
    }
}
