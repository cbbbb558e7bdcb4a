/*
 * Immutable description of a trading account with its FCM details. Identity is the numeric
 * AccountID alone: Equals and GetHashCode ignore every other field, so two instances with the same
 * ID but different names or FCM data are equal and hash alike. ToString builds a display label
 * from the name, FCM and FCM account ID.
 */
using System;

using QUAREVIA.Trader.DataAccess.Gateway.Protocol;


namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// Incapsulates account information
    /// </summary>
    public sealed class AccountData
    {
        #region Local Data

        public readonly Int32 AccountID;                 // account ID; unique over all accounts
        public readonly String FCMAccountID;             // account ID in FCM system
        public readonly String AccountName;              // human-readable name
        public readonly String FCMID;                    // FCM id
        public readonly String FCM;                      // FCM
        public readonly GatewayFcmType FCMType;          // FCM type     
        public readonly GatewayFcmClass FcmClass;        // FCM class
        public readonly DateTime PreviousCloseDate;

        #endregion


        #region Constructors

        /// <summary>
        /// Shorter constructor for callers inside the assembly; it fills FcmClass with
        /// FcmClassNone.
        /// </summary>
        internal AccountData(Int32 acctID, String fcmAcctID, String acctName, DateTime prevCloseDate, String fcmID,
            String fcm, GatewayFcmType fcmType) : this(acctID, fcmAcctID, acctName, prevCloseDate, fcmID, fcm, fcmType,
            GatewayFcmClass.FcmClassNone)
        {
        }

        /// <summary>
        /// AccountData constructor
        /// </summary>
        public AccountData(Int32 acctID, String fcmAcctID, String acctName, DateTime prevCloseDate, String fcmID, String fcm, GatewayFcmType fcmType, GatewayFcmClass fcmClass)
        {
            AccountID = acctID;
            AccountName = acctName;
            // Only the date part is kept, so a value of 2:30 PM on some day is stored as midnight
            // of that day.
            PreviousCloseDate = prevCloseDate.Date;
            FCMAccountID = fcmAcctID;
            FCMID = fcmID;
            FCM = fcm;
            FCMType = fcmType;
            FcmClass = fcmClass;
        }

        #endregion


        #region Methods

        public override string ToString()
        {
            // Example: name Main, FCM X and FCM account 123 give "Main (X: 123)"; a null field is
            // printed as empty text.
            return String.Format("{0} ({1}: {2})", AccountName, FCM, FCMAccountID);
        }

         public override bool Equals(object obj)
        {
            // Requires an exact runtime type match; because the class is sealed this only rejects
            // null and other types.
            if(obj == null || GetType() != obj.GetType())
                return false;
            AccountData other = (AccountData)obj;
            return AccountID == other.AccountID;
        }

        public override int GetHashCode()
        {
            return AccountID.GetHashCode();
        }
        #endregion
    }
}
