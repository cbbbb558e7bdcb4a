using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// Implements gateway querying for native futures strategies available for the specified gateway.
    /// </summary>
    public sealed class NativeStrategiesQuery : IGatewayCommand
    {
        #region Public Properties

        /// <summary>
        /// Gets the identifier of the query  matching a request message.
        /// </summary>
        /// <value>Returns a unique identifier of the query.</value>
        public string QueryId
        {
            get { return _request.QueryId; }
        }

        #endregion

        #region Private Fields

        private readonly Action<IEnumerable<StrategyLegInfo>> _completed;
        private readonly Action<string> _errorOccurred;
        private readonly GatewayQuery _request;

        private ThreadSafeBoolean _cancelled;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <b>NativeStrategiesQuery</b> class.
        /// </summary>
        /// <param name="fullGatewayName">
        /// The fully qualified name of a gateway.
        /// <see cref="IPlatformManager.GetRoutedGateways"/></param>
        /// <param name="completed">
        /// The delegate that is invoked when a list of strategy legs is received.
        /// </param>
        /// <param name="errorOccurred">
        /// The delegate that is invoked when an error occurs while querying.
        /// </param>
        public NativeStrategiesQuery(string fullGatewayName, Action<IEnumerable<StrategyLegInfo>> completed, Action<string> errorOccurred)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(fullGatewayName, "fullGatewayName");
            QUAREVIAUtils.VerifyArgumentNotNull(completed, "completed");
            QUAREVIAUtils.VerifyArgumentNotNull(errorOccurred, "errorOccurred");

            _completed = completed;
            _errorOccurred = errorOccurred;
            _request = new GatewayQuery(GatewayStrategies.GetQuery(fullGatewayName));
        }

        #endregion

        #region Implementation of IGatewayCommand

        public IGatewayRequest GetRequestMessage()
        {
            return _request;
        }

        public bool DispatchResponse(IGatewayResponse response)
        {
            return ((IGatewayMatch<GatewayQuery, GatewayQueryResponse>)response).Match(_request, processResponse);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Allows to cancel waiting for a previously posted request.
        /// </summary>
        public void Cancel()
        {
            _cancelled.SetValue(true);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on the thread that delivers responses; both callbacks are posted to
        /// Synchronizer.Context.
        /// </summary>
        private void processResponse(GatewayQueryResponse response)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(response, "response");
            // The cancel flag is checked again inside each posted callback, because Cancel may be
            // called after posting and before the callback runs.
            if (_cancelled.GetValue())
            {
                return;
            }
            // A missing or null first item is treated as an error, and the response message text
            // is reported instead.
            if (QUAREVIA.Framework.Core.Utility.CollectionsUtil.IsEmpty(response.Items) || response.Items[0] == null)
            {
                Synchronizer.Context.Post(state =>
                {
                    if (!_cancelled.GetValue()) _errorOccurred(response.Message.Text);
                }, null);
            }
            else
            {
                // The sequence is lazy, so legs are built and deduplicated on the synchronizer
                // thread when the consumer enumerates them.
                var dataToSend = GatewayStrategies.GetData((GatewayDataList)response.Items[0]).Select(row => new StrategyLegInfo(row)).Distinct();
                Synchronizer.Context.Post(state =>
                {
                    if (!_cancelled.GetValue()) _completed(dataToSend);
                }, null);
            }
        }

        #endregion
    }
}
