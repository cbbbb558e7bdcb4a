using System.Collections.Generic;
using System.Linq;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
    /// <summary>
    /// Contract numbers that move at once: element 0 is the new number (0 when the contract
    /// expired) and each next element moves into the number of the one before it.
    /// </summary>
    public sealed class NWayMoveData
    {
        public NWayMoveData(IEnumerable<uint> contractNumberChain)
        {
            ContractNumberChain = contractNumberChain.ToList().AsReadOnly();
        }

        public IList<uint> ContractNumberChain { get; private set; }
    }
}
