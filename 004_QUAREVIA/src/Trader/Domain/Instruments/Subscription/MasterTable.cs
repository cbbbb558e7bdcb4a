/*
 * Collects master table data by visiting each item of a response. Each item calls back into
 * VisitContractData or VisitCommodityData, which store it by contract number or commodity number.
 * A later item with the same number replaces the earlier one. The lookups return null for unknown
 * numbers.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    public sealed class MasterTable : IMasterTableDataVisitor
    {
        private readonly Dictionary<uint, IContractData> _contractMasterTable =
            new Dictionary<uint, IContractData>();
        private readonly Dictionary<uint, ICommodityData> _commodityMasterTable =
            new Dictionary<uint, ICommodityData>();
        private readonly ILogger _logger;

        internal MasterTable(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Items are applied in response order, so the last duplicate wins.
        /// </summary>
        internal void ApplyMasterTableDataResponse(MasterTableDataResponse response)
        {
            if (_logger.IsDebugEnabled)
            {
                string msg = string.Format("MasterTable: for Token {0} received {1} items.", response.Token, response.MasterTableData.Count);
                _logger.Debug(msg);
            }
            foreach (var item in response.MasterTableData)
            {
                item.AcceptMasterTableDataVisitor(this);
            }
        }

        /// <summary>
        /// The suffix is logged only when the item is a concrete ContractData and its suffix is
        /// non-empty.
        /// </summary>
        void IMasterTableDataVisitor.VisitContractData(IContractData contractData)
        {
            var Info = contractData.CommonContractInfo;
            _contractMasterTable[Info.ContractNumber] = contractData;
            if (_logger.IsDebugEnabled)
            {
                string suffix = string.Empty;
                var data = contractData as ContractData;
                if (data != null)
                {
                    var info = Info.SymbolSuffix;
                    if (!string.IsNullOrEmpty(info))
                    {
                        suffix = ", Suffix=" + info;
                    }
                }
                string msg = string.Format("MasterTable: add Contract #{0}, InvId {1}, Commodity# {2}{3}",
                    Info.ContractNumber, Info.InvariantId, Info.CommodityIndex, suffix);

                _logger.Debug(msg);
            }
        }
        
        void IMasterTableDataVisitor.VisitCommodityData(ICommodityData commodityData)
        {
            var Info = commodityData.CommonCommodityInfo;
            _commodityMasterTable[Info.CommodityNumber] = commodityData;
            if (_logger.IsDebugEnabled)
            {
                string msg = string.Format("MasterTable: add Commodity #{0}.", Info.CommodityNumber);
                _logger.Debug(msg);
            }
        }

        /// <summary>
        /// Returns null when no commodity has this number.
        /// </summary>
        internal ICommodityData LookupCommodity(uint index)
        {
            ICommodityData commodity;
            _commodityMasterTable.TryGetValue(index, out commodity);
            return commodity;
        }

        internal IContractData LookupContract(uint cnum)
        {
            IContractData contract;
            _contractMasterTable.TryGetValue(cnum, out contract);
            return contract;
        }
    }
}
