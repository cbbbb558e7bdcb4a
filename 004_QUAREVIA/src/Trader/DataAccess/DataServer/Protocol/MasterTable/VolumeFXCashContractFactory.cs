/*
 * Singleton factory that supplies ContractFactoryBase with the step that turns volume FX cash
 * contract session info into VolumeFXCashContractSessionData.
 */
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
    internal sealed class VolumeFXCashContractFactory : ContractFactoryBase<FXCashContractInfo2005, FXCashContractInfo2013, VolumeFXCashContractSessionInfo>
    {
        private static readonly VolumeFXCashContractFactory _instance = new VolumeFXCashContractFactory();

        public static VolumeFXCashContractFactory Instance
        {
            get { return _instance; }
        }

        private VolumeFXCashContractFactory()
        {                
        }

        protected override ISessionData CreateSessionData(uint contractNumber, VolumeFXCashContractSessionInfo concreteSessionInfo, ContractSessionDataEx contractSessionEx, int settlement, OptionVolume optionVolume)
        {
            // The optionVolume argument is not passed on; the session data is built only from the
            // contract number, the session info, the extended session data and the settlement.
            return new VolumeFXCashContractSessionData(contractNumber, concreteSessionInfo, contractSessionEx, settlement);
        }            
    }
}
