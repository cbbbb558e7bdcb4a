/*
 * Tracks instrument subscription requests and contract statuses in one shared collection and
 * advances them from DataServer session messages. Callers enqueue requests, and session events are
 * routed back into this visitor, where each response is matched to its pending subscription by
 * request token. Three self-rescheduling pending calls run on the synchronizer context: one
 * expires timed-out requests, one performs grouped delayed unsubscriptions, and one
 * force-unsubscribes contracts that sent unrequested quotes. N-way move data expires or renumbers
 * contracts. Every access to the collection happens under a lock on it, and Stop detaches the
 * events and cancels the calls.
 */
using System;
using System.Collections.Generic;
using System.Text;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.InstrumentManager;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
	internal sealed class SubscriptionProcessor : BaseDataServerDataVisitor
	{
		#region private fields
		/// <summary>
		/// Each key and delay pair names one recurring pending call; Stop removes the calls by
		/// these keys.
		/// </summary>
		private const int EXPIRATION_CHECK_TIMEOUT_SECONDS = 5;
		private const string EXPIRED_CALL_KEY = "ExpiredSubscriptionsVerificationTask";

		private const string UNSUBSCRIPTION_CALL_KEY = "UnsubscribeFromNotReferncedInstrumentTask";
		private const int SUSPEND_UNSUBSCRIBE_IN_SECONDS = 30;

		private const string DELAYED_UNSUBSCRIPTION_CALL_KEY = "DelayedUnsubscribeInstrumentTask";
		private const int DELAYED_UNSUBSCRIPTION_TIMEOUT_SECONDS = 10;

		/// <summary>
		/// The first flag covers both the expiration call and the delayed-unsubscription call,
		/// which start together; the second covers the force-unsubscribe call.
		/// </summary>
		private bool _hasExpireTimerStarted;
		private bool _hasUnexpectedQuotesTimerStarted;

		/// <summary>
		/// Holds subscriptions keyed by request token and contract statuses keyed by contract
		/// number; it is also the lock object for every method here.
		/// </summary>
		private readonly InstrumentSubscriptionCollection _subscriptionCollection = new InstrumentSubscriptionCollection();

		private readonly MasterTable _masterTable;
		private readonly ILogger _logger;
		#endregion

		#region construction
		/// <summary>
		/// The session events are attached here, so messages can arrive as soon as construction
		/// ends; Stop detaches them.
		/// </summary>
		public SubscriptionProcessor(MasterTable masterTable, ILogger logger)
		{
			_masterTable = masterTable;
			_logger = logger;

			ComponentHome<IDataServerSession>.GetComponent().DataServerMessage += processDataServerMessage;
			ComponentHome<IDataServerSession>.GetComponent().SecBufMessage += processSecBufMessage;
		}
		#endregion

		#region public methods
		/// <summary>
		/// A null instrument or the Unknown level is rejected before anything is stored. The
		/// request is queued on the instrument's subscription record, which is fetched or created
		/// for that instrument.
		/// </summary>
		public void EnqueueSubscriptionRequest(InstrumentSubscriptionLevel subscriptionLevel, IInstrument instrument)
		{
			QUAREVIAUtils.VerifyArgument(instrument != null && subscriptionLevel != InstrumentSubscriptionLevel.Unknown,
				string.Format("Invalid arguments: request[{0}], instrument[{1}]",
					subscriptionLevel, instrument != null ? instrument.FullNameInGatewayFormat : string.Empty));

			lock(_subscriptionCollection)
			{
				InstrumentSubscription subscription = _subscriptionCollection.GetOrCreate(instrument);
				subscription.EnqueueSubscriptionRequest(subscriptionLevel);
			}

			// After Stop resets this flag, the next request starts both recurring calls again.
			if(_hasExpireTimerStarted == false)
			{
				// Each call runs with no arguments on the synchronizer context and reschedules
				// itself, so one start keeps it running until Stop.
				PendingCalls.Add(EXPIRED_CALL_KEY, new Action(processExpiredSubscriptions), Synchronizer.Context, new object[0], EXPIRATION_CHECK_TIMEOUT_SECONDS);
				PendingCalls.Add(DELAYED_UNSUBSCRIPTION_CALL_KEY, new Action(processDelayedUnsubscriptions), Synchronizer.Context, new object[0], DELAYED_UNSUBSCRIPTION_TIMEOUT_SECONDS);
				_hasExpireTimerStarted = true;
			}
		}

		public void Stop()
		{
			ComponentHome<IDataServerSession>.GetComponent().DataServerMessage -= processDataServerMessage;
			ComponentHome<IDataServerSession>.GetComponent().SecBufMessage -= processSecBufMessage;

			lock(_subscriptionCollection)
			{
				_subscriptionCollection.Clear();

				if(_hasExpireTimerStarted)
				{
					PendingCalls.Remove(EXPIRED_CALL_KEY);
					PendingCalls.Remove(DELAYED_UNSUBSCRIPTION_CALL_KEY);
					_hasExpireTimerStarted = false;
				}

				if(_hasUnexpectedQuotesTimerStarted)
				{
					PendingCalls.Remove(UNSUBSCRIPTION_CALL_KEY);
					_hasUnexpectedQuotesTimerStarted = false;
				}
			}
		}

		/// <summary>
		/// Marks the contract as having received a quote it was not subscribed for. The first such
		/// quote starts the force-unsubscribe check, which then repeats every 30 seconds.
		/// </summary>
		public void ProcessUnexpectedQuote(uint contractNumber)
		{
			GetOrCreateContractStatus(contractNumber).OnUnexpectedQuote();

			if(!_hasUnexpectedQuotesTimerStarted)
			{
				PendingCalls.Add(UNSUBSCRIPTION_CALL_KEY, new Action(unsubscribeHandler), Synchronizer.Context, new object[0], SUSPEND_UNSUBSCRIBE_IN_SECONDS);
				_hasUnexpectedQuotesTimerStarted = true;
			}
		}

		public ContractStatus GetOrCreateContractStatus(uint contractNumber)
		{
			lock(_subscriptionCollection)
			{
				return _subscriptionCollection.GetOrCreateContractStatus(contractNumber);
			}
		}

		public void UpdateContractNumber(uint oldContractNumber, uint newContractNumber)
		{
			lock(_subscriptionCollection)
			{
				_subscriptionCollection.UpdateContractNumber(oldContractNumber, newContractNumber);
			}
		}

		/// <summary>
		/// Removes both the subscription and the contract status for the number, expiring whichever
		/// exists; either may be absent. processNWayMove calls this while already holding the lock,
		/// and the C# lock is reentrant, so the nested lock does not block.
		/// </summary>
		public void ExpireInstrument(uint contractNumber)
		{
			lock(_subscriptionCollection)
			{
				InstrumentSubscription subscription = _subscriptionCollection.RemoveSubscription(contractNumber);
				if(subscription != null)
				{
					_logger.Info(string.Format("SubscriptionProcessor: Expire subscription {0}", contractNumber));
					subscription.Expire();
				}

				ContractStatus contractStatus = _subscriptionCollection.GetContractStatus(contractNumber);
				if(contractStatus != null)
				{
					_logger.Info(string.Format("SubscriptionProcessor: Expire ContractStatus {0}", contractNumber));
					contractStatus.Expire();

					_subscriptionCollection.RemoveContractStatus(contractNumber);
				}
			}
		}
		#endregion

		#region BaseDataServerDataVisitor implementation
		public override void VisitMasterTableCompleteResponse(MasterTableDataCompleteResponse response)
		{
			// No worries here, ignore it for now
		}

		/// <summary>
		/// A request whose master table is unavailable cannot go on, so its subscription is taken
		/// out and fails with MasterTableNotAvailableException.
		/// </summary>
		public override void VisitMasterTableNotAvailableResponse(MasterTableNotAvailableResponse response)
		{
			lock(_subscriptionCollection)
			{
				InstrumentSubscription subscription = _subscriptionCollection.Remove(response.Token);
				if(subscription != null)
					subscription.HandleException(new MasterTableNotAvailableException());
			}
		}

		public override void VisitMasterTableDataResponse(MasterTableDataResponse response)
		{
			uint tokenOfResponse = response.Token;
			lock(_subscriptionCollection)
			{
				// Add all the master table data to the MasterTable.  This is done regardless of whether
				// or not the token matches any pending subscriptions because the master table data
				// may be queued while we are waiting for some other data that doesn't match the token.
				_masterTable.ApplyMasterTableDataResponse(response);

				// Data for a token with no pending subscription has still been applied to the
				// master table above, but goes no further.
				if(_subscriptionCollection.Find(tokenOfResponse) == null)
				{
					if(_logger.IsDebugEnabled)
					{
						_logger.Debug(string.Format("Ignoring injected packet [Token={0}]. Not waiting response for that token.", tokenOfResponse));
					}
					return;
				}

				// An empty list completes the master table step at once, since no contract data
				// would reach the visitor to complete it.
				if(response.MasterTableData.Count == 0)
				{
					_subscriptionCollection.CompleteMasterTable(tokenOfResponse);
					return;
				}

				MasterTableDataVisitor visitor = new MasterTableDataVisitor(tokenOfResponse, _subscriptionCollection);
				foreach(IMasterTableData data in response.MasterTableData)
				{
					data.AcceptMasterTableDataVisitor(visitor);
				}
			}
		}

		/// <summary>
		/// Both of these responses end a request: the subscription is removed by token before it
		/// processes the response, and a token with no subscription is ignored.
		/// </summary>
		public override void VisitDoMBookInfoResponse(DoMBookInfoResponse response)
		{
			lock(_subscriptionCollection)
			{
				InstrumentSubscription subscription = _subscriptionCollection.Remove(response.Token);
				if(subscription != null)
					subscription.ProcessDOMBookInfoResponse(response);
			}
		}

		public override void VisitRealTimeDataFilteringResponse(RealTimeDataFilteringResponse response)
		{
			lock(_subscriptionCollection)
			{
				InstrumentSubscription subscription = _subscriptionCollection.Remove(response.Token);
				if(subscription != null)
				{
					subscription.ProcessRealTimeDataFilteringResponse(response);
				}
			}
		}
		#endregion

		#region private methods
		/// <summary>
		/// Otherwise it asks the collection which contracts to drop and sends one filter-list
		/// unsubscribe request for all of them. It then marks each contract's status as
		/// force-unsubscribed and reschedules itself.
		/// </summary>
		private void unsubscribeHandler()
		{
			// Reschedules while disconnected so the force unsubscribe check resumes after
			// reconnecting.
			if(!ComponentHome<IDataServerSession>.GetComponent().IsConnected)
			{
				PendingCalls.Add(UNSUBSCRIPTION_CALL_KEY, new Action(unsubscribeHandler), Synchronizer.Context, new object[0], SUSPEND_UNSUBSCRIBE_IN_SECONDS);
				return;
			}

			lock(_subscriptionCollection)
			{
				uint[] contractNumbersToUnsubcribe = _subscriptionCollection.GetContractNumbersForUnsubscribe();
				if(contractNumbersToUnsubcribe.Length > 0)
				{
					// The list of contract numbers is built as a string only when debug logging is
					// on.
					if(_logger.IsDebugEnabled)
					{
						StringBuilder contractNumbers = new StringBuilder("ST: Force unsubscribe from contracts: ");
						foreach(uint contractNumber in contractNumbersToUnsubcribe)
						{
							contractNumbers.Append(contractNumber).Append(", ");
						}
						_logger.Debug(contractNumbers.ToString());
					}

					ComponentHome<IDataServerSession>.GetComponent().SendFilterListRequestForUnsubscribe(contractNumbersToUnsubcribe);

					foreach(uint contractNumber in contractNumbersToUnsubcribe)
					{
						// GetOrCreate makes sure each contract just unsubscribed has a status to
						// mark.
						_subscriptionCollection.GetOrCreateContractStatus(contractNumber).OnForceUnsubscribe();
					}
				}
				PendingCalls.Add(UNSUBSCRIPTION_CALL_KEY, new Action(unsubscribeHandler), Synchronizer.Context, new object[0], SUSPEND_UNSUBSCRIBE_IN_SECONDS);
			}
		}

		/// <summary>
		/// Waits while disconnected; otherwise it logs and expires each expired subscription the
		/// collection returns, keyed by token, then reschedules itself.
		/// </summary>
		private void processExpiredSubscriptions()
		{
			if(!ComponentHome<IDataServerSession>.GetComponent().IsConnected)
			{
				PendingCalls.Add(EXPIRED_CALL_KEY, new Action(processExpiredSubscriptions), Synchronizer.Context, new object[0], EXPIRATION_CHECK_TIMEOUT_SECONDS);
				return;
			}

			lock(_subscriptionCollection)
			{
				foreach(KeyValuePair<uint, InstrumentSubscription> subscription in _subscriptionCollection.ExtractExpiredSubscription())
				{
					_logger.Warn(string.Format("Request by [Token={0}] is expired.", subscription.Key));
					subscription.Value.Expire();
				}
				PendingCalls.Add(EXPIRED_CALL_KEY, new Action(processExpiredSubscriptions), Synchronizer.Context, new object[0], EXPIRATION_CHECK_TIMEOUT_SECONDS);
			}
		}

		/// <summary>
		/// Unlike the other two handlers, this one reschedules from a single place after the
		/// connection check, so it keeps its 10-second period while disconnected and just skips the
		/// work.
		/// </summary>
		private void processDelayedUnsubscriptions()
		{
			if(ComponentHome<IDataServerSession>.GetComponent().IsConnected)
			{
				lock(_subscriptionCollection)
				{
					_subscriptionCollection.ProcessGroupDelayedUnsubscription();
				}
			}

			PendingCalls.Add(DELAYED_UNSUBSCRIPTION_CALL_KEY, new Action(processDelayedUnsubscriptions), Synchronizer.Context, new object[0], DELAYED_UNSUBSCRIPTION_TIMEOUT_SECONDS);
		}

		/// <summary>
		/// An exception fails the request it belongs to, found by the request token. Otherwise each
		/// data item dispatches itself to the matching Visit method. Null data with no exception is
		/// ignored.
		/// </summary>
		private void processDataServerMessage(object sender, ClientResponseEventArgs<IDataServerData[]> eventArgs)
		{
			if(eventArgs.Exception != null)
			{
				lock(_subscriptionCollection)
				{
					InstrumentSubscription subscription = _subscriptionCollection.Remove(eventArgs.RequestData.Token);
					if(subscription != null)
						subscription.HandleException(eventArgs.Exception);
				}
			}
			else if(eventArgs.Data != null)
			{
				foreach(IDataServerData data in eventArgs.Data)
				{
					data.AcceptDataServerDataVisitor(this);
				}
			}
		}

		/// <summary>
		/// Only n-way move items are handled; failed messages and other secondary buffer items are
		/// skipped.
		/// </summary>
		private void processSecBufMessage(object sender, ClientResponseEventArgs<LinkedList<object>> e)
		{
			if(e.Exception == null && e.Data != null)
			{
				foreach(var data in e.Data)
				{
					if(data is NWayMoveData)
						processNWayMove((NWayMoveData)data);
				}
			}
		}

		/// <summary>
		/// Example: chain [100, 101, 102] first expires 100, then moves 101 to 100 and 102 to 101.
		/// This order frees each number before the next contract takes it.
		/// </summary>
		private void processNWayMove(NWayMoveData data)
		{
			if(data.ContractNumberChain.Count == 0)
			{
				return;
			}

			lock(_subscriptionCollection)
			{
				var oldContractNumber = data.ContractNumberChain[0];
				if(oldContractNumber > 0)
				{
					ExpireInstrument(oldContractNumber);
				}

				for(var i = 1; i < data.ContractNumberChain.Count; i++)
				{
					processContractNumberMovePair(data.ContractNumberChain[i], data.ContractNumberChain[i - 1]);
				}
			}
		}

		/// <summary>
		/// Runs only under the lock taken in processNWayMove. A zero source, or one with no
		/// contract status, is skipped. A zero destination expires the source instead of
		/// renumbering it.
		/// </summary>
		private void processContractNumberMovePair(uint source, uint destination)
		{
			if(source == 0 || _subscriptionCollection.GetContractStatus(source) == null)
			{
				return;
			}

			if(destination == 0)
			{
				ExpireInstrument(source);
			}
			else
			{
				_logger.Info(string.Format("SubscriptionProcessor: Move CNum {0} <- {1}", destination, source));
				UpdateContractNumber(source, destination);
			}
		}
		#endregion

		#region nested types
		/// <summary>
		/// Visits the contract entries of one master table response for one token. Every contract's
		/// status is marked as having master table data, even when no instrument matches or the
		/// subscription is gone. The instrument is looked up first through the instrument manager,
		/// then through option resolution.
		/// </summary>
		private class MasterTableDataVisitor : IMasterTableDataVisitor
		{
			private readonly uint _tokenOfResponse;
			private readonly InstrumentSubscriptionCollection _instrumentSubscriptions;

			public MasterTableDataVisitor(uint tokenOfResponse, InstrumentSubscriptionCollection instrumentSubscriptions)
			{
				_tokenOfResponse = tokenOfResponse;
				_instrumentSubscriptions = instrumentSubscriptions;
			}

			public void VisitContractData(IContractData contractData)
			{
				uint contractNumber = contractData.CommonContractInfo.ContractNumber;
				_instrumentSubscriptions.GetOrCreateContractStatus(contractNumber).OnMasterTableDataReceived();

				IInstrument instrument = ComponentHome<IInstrumentManager>.GetComponent().GetInstrumentByContractNumber(contractNumber)
					?? OptionResolveCommand.GetInstrumentByContractNumber(contractNumber);
				if(instrument == null)
					return;

				InstrumentSubscription subscription = _instrumentSubscriptions.Find(_tokenOfResponse);
				if(subscription == null)
					return;

				// A true result from ApplyMasterTableData completes the master table step for the
				// token; false leaves the step waiting for more entries.
				if(subscription.ApplyMasterTableData(contractData))
					_instrumentSubscriptions.CompleteMasterTable(_tokenOfResponse);
			}

			/// <summary>
			/// Commodity entries get no subscription handling here.
			/// </summary>
			public void VisitCommodityData(ICommodityData commodityData)
			{
			}
		}
		#endregion
	}
}
