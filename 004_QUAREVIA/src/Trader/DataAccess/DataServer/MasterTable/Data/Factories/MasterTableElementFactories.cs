using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;

namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Factories
{
    /// <summary>Contract types of MT_CONTRACT elements (InfoEntityHeader.SubType).</summary>
    internal enum ContractType : byte
    {
        Future = 1,
        VolumeFXCash = 2
    }

    /// <summary>Reads an MT_CONTRACT element: the common fields, then the contract of its type; null for a type the client does not read.</summary>
    internal sealed class ContractFactory : IMasterTableElementFactory
    {
        public IMasterTableData CreateElement(InfoEntityHeader header, MemoryBinaryReader reader)
        {
            CommonContractInfo commonInfo = reader.MapStructure<CommonContractInfo>();
            switch ((ContractType)header.SubType)
            {
                case ContractType.Future:
                    return FutureContractFactory.Instance.CreateContractData(commonInfo, reader);
                case ContractType.VolumeFXCash:
                    return VolumeFXCashContractFactory.Instance.CreateContractData(commonInfo, reader);
                default:
                    return null;
            }
        }
    }

    /// <summary>Reads an MT_COMMODITY element.</summary>
    internal sealed class CommodityFactory : IMasterTableElementFactory
    {
        public IMasterTableData CreateElement(InfoEntityHeader header, MemoryBinaryReader reader)
        {
            return new CommodityData(reader.MapStructure<CommonCommodityInfo>());
        }
    }

    /// <summary>Reads an MT_OPTIONLD element.</summary>
    internal sealed class OptionLdFactory : IMasterTableElementFactory
    {
        public IMasterTableData CreateElement(InfoEntityHeader header, MemoryBinaryReader reader)
        {
            return reader.MapStructure<OptionLeadInfo2013>();
        }
    }
}
