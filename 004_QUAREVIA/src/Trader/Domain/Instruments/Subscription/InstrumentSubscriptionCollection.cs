using System;
using System.Collections.Generic;

using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Domain.Instruments.Data;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    /// <summary>
    /// Keeps three separate indexes: subscriptions per instrument ID, which live until Clear;
    /// in-flight requests per response token, which live until they are answered or time out; and
    /// contract statuses per server contract number.
    /// </summary>
    internal sealed class InstrumentSubscriptionCollection
    {
        private readonly IDictionary<int, InstrumentSubscription> _instrumentSubscriptionsByInstrument = new Dictionary<int, InstrumentSubscription>();
        private readonly IDictionary<uint, SubscriptionInfo> _instrumentSubscriptionsByToken = new Dictionary<uint, SubscriptionInfo>();
        private readonly Dictionary<uint, ContractStatus> _contractStatuses = new Dictionary<uint, ContractStatus>();

        #region [ Public methods ]

        /// <summary>
        /// Remove instrument subscription
        /// </summary>
        /// <param name="token">Token for removing appropriate instrument subscription</param>
        /// <returns>Instrument subscription</returns>
        public InstrumentSubscription Remove(uint token)
        {
            SubscriptionInfo subscriptionByToken;
            // Only the token entry is removed; the per-instrument entry and its event handler
            // stay, so the same subscription can send new requests.
            if (_instrumentSubscriptionsByToken.TryGetValue(token, out subscriptionByToken))
            {
                _instrumentSubscriptionsByToken.Remove(token);
                return subscriptionByToken.Subscription;
            }
            return null;
        }

        /// <summary>
        /// Find instrument subscription
        /// </summary>
        /// <param name="token">Token of searching instrument subscription</param>
        /// <returns>Instrument subscription if found, otherwise - null</returns>
        public InstrumentSubscription Find(uint token)
        {
            SubscriptionInfo subscriptionInfo;
            _instrumentSubscriptionsByToken.TryGetValue(token, out subscriptionInfo);
            return subscriptionInfo == null ? null : subscriptionInfo.Subscription;
        }

        /// <summary>
        /// Get existed instrument subscription or create if needed
        /// </summary>
        /// <param name="instrument">To get instrument subscription of specified instrument</param>
        /// <returns>Instrument subscription</returns>
        public InstrumentSubscription GetOrCreate(IInstrument instrument)
        {
            InstrumentSubscription instrumentSubscription;
            if (_instrumentSubscriptionsByInstrument.TryGetValue(instrument.InstrumentID, out instrumentSubscription))
            {
                return instrumentSubscription;
            }

            instrumentSubscription = new InstrumentSubscription(instrument);
            _instrumentSubscriptionsByInstrument[instrument.InstrumentID] = instrumentSubscription;
            // The handler records each request token as it is sent, and that is the only way
            // entries reach the token index.
            instrumentSubscription.RequestSent += processSubscriptionRequestSent;
            return instrumentSubscription;
        }

        /// <summary>
        /// Clear all subscriptions in collection
        /// </summary>
        public void Clear()
        {
            // Handlers are detached before the maps are cleared, so subscriptions that are still
            // alive do not write tokens back into a cleared collection.
            foreach (var subscription in _instrumentSubscriptionsByInstrument.Values)
            {
                subscription.RequestSent -= processSubscriptionRequestSent;
            }

            _instrumentSubscriptionsByInstrument.Clear();
            _instrumentSubscriptionsByToken.Clear();
            _contractStatuses.Clear();
        }

        /// <summary>
        /// Complete master table subscription in collection
        /// </summary>
        /// <param name="responseToken">Subscription response token</param>
        public void CompleteMasterTable(uint responseToken)
        {
            var subscription = Remove(responseToken);
            if (subscription != null)
                subscription.ProcessMasterTableCompleteResponse();
        }

        /// <summary>
        /// Extract subscriptions which have any timeouted action
        /// </summary>
        /// <returns>List of expired subscriptions</returns>
        public Dictionary<uint, InstrumentSubscription> ExtractExpiredSubscription()
        {
            var result = new Dictionary<uint, InstrumentSubscription>();
            // TickCount wraps around after about 24.9 days; the signed difference stays correct
            // across the wrap as long as the timeout is far shorter than that.
            var now = Environment.TickCount;

            foreach (var pair in _instrumentSubscriptionsByToken)
            {
                var expirationDuration = pair.Value.ExpirationTime - now;

                // A value of zero or less means the deadline has been reached; for example, an
                // expiration at 10,000 checked at 10,000 counts as expired.
                if (expirationDuration <= 0)
                {
                    result.Add(pair.Key, pair.Value.Subscription);
                }
            }

            // Removal happens in a second pass because changing the dictionary while it is being
            // enumerated would throw.
            foreach (var errorToken in result.Keys)
            {
                _instrumentSubscriptionsByToken.Remove(errorToken);
            }

            return result;
        }

        /// <summary>
        /// Removes subscriptions by specified QUAREVIA data server contract number
        /// </summary>
        /// <param name="contractNumber">QUAREVIA data server contract number</param>
        /// <returns>Instrument subscription</returns>
        public InstrumentSubscription RemoveSubscription(uint contractNumber)
        {
            KeyValuePair<uint, SubscriptionInfo>? pair = null;
            // A linear scan over the token index; only the first token found for the contract is
            // removed, and any other tokens for that contract remain.
            foreach (var item in _instrumentSubscriptionsByToken)
            {
                if (item.Value.Subscription.ContractNumber == contractNumber)
                {
                    pair = item;
                    break;
                }
            }

            if (pair != null)
            {
                _instrumentSubscriptionsByToken.Remove(pair.Value.Key);
                return pair.Value.Value.Subscription;
            }

            return null;
        }

        /// <summary>
        /// Gets or creates status of specified contract number
        /// </summary>
        /// <param name="contractNumber">QUAREVIA data server contract number</param>
        /// <returns>Contract status</returns>
        public ContractStatus GetOrCreateContractStatus(uint contractNumber)
        {
            var contractStatus = GetContractStatus(contractNumber);

            if (contractStatus == null)
            {
                contractStatus = new ContractStatus(contractNumber);
                // Add cannot throw on a duplicate here, because the lookup just above found no
                // entry for this number.
                _contractStatuses.Add(contractNumber, contractStatus);
            }

            return contractStatus;
        }

        /// <summary>
        /// Resend delayed unsubscription for instruments where timeout is already done
        /// </summary>
        public void ProcessGroupDelayedUnsubscription()
        {
            foreach (var instrumentSubscription in _instrumentSubscriptionsByInstrument.Values)
                if (instrumentSubscription.PendingForUnsubscription)
                    instrumentSubscription.CompletePendingUnsubscribeOperation();
        }

        /// <summary>
        /// Get contract status by QUAREVIA data server contract number
        /// </summary>
        /// <param name="contractNumber">QUAREVIA data server contract number</param>
        /// <returns>Contract status</returns>
        public ContractStatus GetContractStatus(uint contractNumber)
        {
            ContractStatus contractStatus;
            _contractStatuses.TryGetValue(contractNumber, out contractStatus);
            return contractStatus;
        }
        
        /// <summary>
        /// Updates status of specified contract number
        /// </summary>
        /// <param name="oldContractNumber">Old contract number</param>
        /// <param name="newContractNumber">New contract number</param>
        public void UpdateContractNumber(uint oldContractNumber, uint newContractNumber)
        {
            ContractStatus contractStatus;
            if (_contractStatuses.TryGetValue(oldContractNumber, out contractStatus))
            {
                contractStatus.ContractNumber = newContractNumber;
                _contractStatuses.Remove(oldContractNumber);
                _contractStatuses[newContractNumber] = contractStatus;
            }
        }

        /// <summary>
        /// Remove contract status by QUAREVIA data server contract number
        /// </summary>
        /// <param name="contractNumber">QUAREVIA data server contract number</param>
        public void RemoveContractStatus(uint contractNumber)
        {
            _contractStatuses.Remove(contractNumber);
        }

        /// <summary>
        /// Get contract numbers for unsubscribe which were cleared in second-level cache and not in use
        /// </summary>
        /// <returns>List of QUAREVIA data server contract numbers</returns>
        public uint[] GetContractNumbersForUnsubscribe()
        {
            // The set removes duplicate numbers, because a status whose number was changed to a
            // value already in use could otherwise appear twice.
            var contractNumbers = new HashSet<uint>();
            foreach (var contractStatus in _contractStatuses.Values)
            {
                if (contractStatus.NeedToForceUnsubscribe)
                {
                    contractNumbers.Add(contractStatus.ContractNumber);
                }
            }

            // An empty array is returned, never null, when nothing needs unsubscribing.
            if (contractNumbers.Count == 0)
                return new uint[0];

            var contractNumbersForUnsubscribe = new uint[contractNumbers.Count];
            contractNumbers.CopyTo(contractNumbersForUnsubscribe);
            return contractNumbersForUnsubscribe;
        }

        #endregion

        private void processSubscriptionRequestSent(uint token, InstrumentSubscription instrumentSubscription)
        {
            // The indexer overwrites any earlier entry for the same token and restarts its
            // expiration clock.
            _instrumentSubscriptionsByToken[token] = new SubscriptionInfo(instrumentSubscription);
        }

        #region [ Sub types ]

        private sealed class SubscriptionInfo
        {
            public readonly InstrumentSubscription Subscription;
            public readonly int ExpirationTime;
            /// <summary>
            /// The expiration window is twice the configured server request timeout; for example, a
            /// 30 s timeout gives 60,000 ms. It is read once, when the type is first used, so later
            /// configuration changes are not picked up.
            /// </summary>
            private static readonly int SUBSCRIPTION_EXPIRATION_TIMEOUT = (int)Configuration.DataServerRequestsTimeout.TotalMilliseconds * 2;

            public SubscriptionInfo(InstrumentSubscription subscription)
            {
                Subscription = subscription;
                // The deadline is fixed when the request is sent, in TickCount milliseconds, and
                // is compared in ExtractExpiredSubscription.
                ExpirationTime = Environment.TickCount + SUBSCRIPTION_EXPIRATION_TIMEOUT;
            }
        }
        #endregion
    }
}
