/*
 * Supplies the single futures factory used by the generic ContractFactoryBase. The private
 * constructor and static field make Instance the only way to get it. Its one override turns future
 * session info into a FutureContractSessionData, passing the contract number, extended session
 * data and settlement through unchanged.
 */
using System.Diagnostics;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
    internal sealed class FutureContractFactory : 
        ContractFactoryBase<FutureContractInfo2005, FutureContractInfo2013, FutureContractSessionInfo>
    {
        private FutureContractFactory() {}

        public static FutureContractFactory Instance
        {
            [DebuggerStepThrough]
            get { return _instance; }
        }

        /// <summary>
        /// The base class calls this hook with already-typed future session info; the result is
        /// returned as ISessionData.
        /// </summary>
        protected override ISessionData CreateSessionData(uint contractNumber, FutureContractSessionInfo concreteSessionInfo, 
            ContractSessionDataEx contractSessionEx, int settlement, OptionVolume optionVolume)
        {
            return new FutureContractSessionData(contractNumber, concreteSessionInfo, contractSessionEx, settlement);
        }
        
        /// <summary>
        /// Static field initialization completes before this field is first read, so Instance never
        /// returns null.
        /// </summary>
        private static readonly FutureContractFactory _instance = new FutureContractFactory();
    }
}
