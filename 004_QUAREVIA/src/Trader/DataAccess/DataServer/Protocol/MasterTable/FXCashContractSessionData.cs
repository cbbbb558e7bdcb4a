/*
 * Adapts an FX cash contract's session record to the common SessionData shape. The constructor
 * hands the contract number, extended session data and settlement to the base class and keeps the
 * FX record. The overridden price and trade-date properties read from that record on every access,
 * while Volume is fixed at zero whatever the record holds.
 */
using System;
using System.Diagnostics;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session;


namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
    [DebuggerStepThrough]
    internal sealed class FXCashContractSessionData : SessionData
    {
        public FXCashContractSessionData(
            uint contractNumber, FXCashContractSessionInfo fxCashContractSessionInfo, ContractSessionDataEx contractSessionEx, int settlement
                ): base(contractNumber, contractSessionEx, settlement)
        {
            _fxCashContractSessionInfo = fxCashContractSessionInfo;
        }

        public FXCashContractSessionInfo FXCashContractSessionInfo
        {
            [DebuggerStepThrough]
            get { return _fxCashContractSessionInfo; }
        }

        #region SessionData Members
        /// <summary>
        /// Prices are returned as the raw integers stored in the record; no scaling is applied
        /// here.
        /// </summary>
        public override int SessionHiPrice
        {
            get { return _fxCashContractSessionInfo.SesHi; }
        }

        public override int SessionLowPrice
        {
            get { return _fxCashContractSessionInfo.SesLo; }
        }

        public override int SessionOpenPrice
        {
            get { return _fxCashContractSessionInfo.SesOpen; }
        }

        public override DateTime TradeDateUtc
        {
            get { return _fxCashContractSessionInfo.TradeDateUtc; }
        }

        public override int SessionClosePrice
        {
            get { return _fxCashContractSessionInfo.SesClose; }
        }
        #endregion


        #region local UInt32 types overriden

        /// <summary>
        /// Always zero, independent of the wrapped record.
        /// </summary>
        public override uint Volume { get { return 0; } }
        
        #endregion


        #region private vars

        /// <summary>
        /// Source for every overridden property except Volume.
        /// </summary>
        private readonly FXCashContractSessionInfo _fxCashContractSessionInfo;
        #endregion
    }
}
