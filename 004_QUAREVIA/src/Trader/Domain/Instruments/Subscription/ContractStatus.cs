/*
 * Tracks subscription state for one contract number and counts quotes that arrive unexpectedly.
 * NeedToForceUnsubscribe compares that count with a limit, which depends on whether master table
 * data has arrived. A subscribed level, a forced unsubscribe or an exception resets the counter.
 * Expire clears the contract number and marks the contract expired.
 */
using System.Diagnostics;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
  public sealed class ContractStatus
  {
    /// <summary>
    /// Limits on unexpected quotes: 10 before master table data arrives, 50 after.
    /// </summary>
    private const int NUMBER_OF_QUOTES_FOR_NOT_REFERENCED = 10;
    private const int NUMBER_OF_QUOTES_FOR_REFERENCED = 50;

    private int _unexpectedQuote;
    private InstrumentSubscriptionLevel _currentSubscriptionLevel;
    private bool _isMasterTableReceived;

    internal uint ContractNumber { get; set; }
    internal bool IsSubscriptionInProgress { get; set; }
    internal bool IsExpired { get; private set; }

    internal ContractStatus(uint contractNumber)
    {
      ContractNumber = contractNumber;
    }

    public InstrumentSubscriptionLevel CurrentSubscriptionLevel
    {
      [DebuggerStepThrough]
      get
      {
        return _currentSubscriptionLevel;
      }
      internal set
      {
        _currentSubscriptionLevel = value;
        // Becoming subscribed clears the unexpected-quote count, so earlier stray quotes do not
        // count toward an unsubscribe.
        if (IsSubscribed)
        {
          _unexpectedQuote = 0;
        }
      }
    }

    internal bool IsSubscribed
    {
      get
      {
        return _currentSubscriptionLevel != InstrumentSubscriptionLevel.None &&
               _currentSubscriptionLevel != InstrumentSubscriptionLevel.Unsubscribe;
      }
    }

    internal void OnMasterTableDataReceived()
    {
      _isMasterTableReceived = true;
    }

    internal bool NeedToForceUnsubscribe
    {
      get
      {
        // For example, 11 unexpected quotes without a master table set forceTimeout. With a master
        // table, 51 are needed to set timeOut.
        bool forceTimeout = !_isMasterTableReceived && _unexpectedQuote > NUMBER_OF_QUOTES_FOR_NOT_REFERENCED;
        bool timeOut = _isMasterTableReceived && _unexpectedQuote > NUMBER_OF_QUOTES_FOR_REFERENCED;
        if (timeOut || forceTimeout)
        {
          // While a subscription is in progress or active, a timeout only logs a warning, resets
          // the counter and returns false.
          if (IsSubscriptionInProgress || IsSubscribed)
          {
            //it seems we do not block subscription
            ILogger logger = ComponentHome<ILogger>.GetComponent();
            logger.Warn(string.Format("ST: Contract [{0}] received many unexpected quotes, but doesn't require unsubscription now.", ContractNumber));
            _unexpectedQuote = 0;
            return false;
          }
        }
        // Without a master table, the result is true and a warning is logged if enabled. Otherwise
        // the result is timeOut.
        if (forceTimeout)
        {
          ILogger logger = ComponentHome<ILogger>.GetComponent();
          if (logger.IsWarnEnabled)
          {
            logger.Warn(string.Format("ST: We unsubscribe from contract [{0}] but we didn't receive master table for it.", ContractNumber));
          }
          return true;
        }
        return timeOut;
      }
    }

    internal void Expire()
    {
      // The contract number is set to 0 when the contract expires.
      ContractNumber = 0;
      IsExpired = true;
    }

    internal void OnExceptionOccurred()
    {
      // After an exception, the contract is treated as having no master table again, so the lower
      // limit of 10 applies.
      _isMasterTableReceived = false;
      _unexpectedQuote = 0;
    }

    internal void OnUnexpectedQuote()
    {
      _unexpectedQuote++;
    }

    internal void OnForceUnsubscribe()
    {
      _unexpectedQuote = 0;
    }
  }
}
