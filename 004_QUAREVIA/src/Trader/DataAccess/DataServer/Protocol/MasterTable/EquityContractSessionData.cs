/*
 * Exposes one equity contract's session high, low, open and close prices, volume and UTC trade
 * date through the SessionData overrides. Each getter reads straight from the wrapped
 * EquityContractSessionInfo, while the contract number, extended session data and settlement go to
 * the base class.
 */
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session;
using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
    /// <summary>
    /// The debugger steps over this class's members instead of into them.
    /// </summary>
    [DebuggerStepThrough]
    public sealed class EquityContractSessionData : SessionData
    {
        /// <summary>
        /// Assigned once in the constructor, so every property reads the same info instance.
        /// </summary>
        private readonly EquityContractSessionInfo _equitySessionInfo;
        public EquityContractSessionData(UInt32 contractNumber, EquityContractSessionInfo equitySessionInfo, ContractSessionDataEx contractSessionEx, int settlement)
            : base(contractNumber, contractSessionEx, settlement)
        {
            _equitySessionInfo = equitySessionInfo;
        }

        public override Int32 SessionHiPrice
        {
            get { return _equitySessionInfo.SesHi; }
        }

        public override Int32 SessionLowPrice
        {
            get { return _equitySessionInfo.SesLo; }
        }

        public override Int32 SessionOpenPrice
        {
            get { return _equitySessionInfo.SesOpen; }
        }

        public override Int32 SessionClosePrice
        {
            get { return _equitySessionInfo.SesClose; }
        }

        public override UInt32 Volume
        {
            get { return _equitySessionInfo.Volume; }
        }

        public override DateTime TradeDateUtc
        {
            get { return _equitySessionInfo.TradeDateUtc; }
        }
    }
}
