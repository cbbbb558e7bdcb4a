/*
 * Translates an observer status into the matching value request state, one for one across three
 * cases.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Market.Domain.Data
{
  public static class ObserverStatusConverter
  {
    public static ValueRequestState Convert(ObserverStatus observerStatus)
    {
      switch (observerStatus)
      {
        case ObserverStatus.DataRequestInProgress:
          return ValueRequestState.RequestInProgress;
        case ObserverStatus.DataAvailable:
          return ValueRequestState.Available;
        case ObserverStatus.DataUnavailable:
          return ValueRequestState.Unavailable;
        default:
          // Any other value, including a number outside the enum, throws instead of falling back
          // to a default state.
          throw new InvalidOperationException(string.Format("Invalid observer status came '{0}'.", observerStatus));
      }
    }
  }
}
