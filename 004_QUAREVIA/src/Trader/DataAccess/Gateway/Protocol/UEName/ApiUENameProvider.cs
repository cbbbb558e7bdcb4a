using QUAREVIA.Trader.Brand;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName
{
    /// <summary>
    /// UE name provider for API applications.
    /// </summary>
    /// <remarks>
    /// NOTE: UE name of an API application is formed as follows:
    /// SCA/[ApiApplicationNamePrefix]/[HostName]/[ProcessId]/[ThreadId]/[AvailabilityZone]/[InstanceNumber]/[HostId]
    /// </remarks>
    internal sealed class ApiUENameProvider: UENameProviderBase
    {
        /// <summary>
        /// ctor
        /// </summary>
        public ApiUENameProvider(string ueApplicationNamePrefix) : 
            base("SCA", ueApplicationNamePrefix, BrandInfo.UEApplicationNamePrefix)
        {
        }
    }
}
