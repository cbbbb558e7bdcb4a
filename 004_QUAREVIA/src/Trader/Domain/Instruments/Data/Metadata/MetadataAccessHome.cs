/*
 * Component home for IMetadataAccess. The private constructor prevents creating instances.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
  public sealed class MetadataAccessHome : ComponentHome<IMetadataAccess>
  {
    // hide constructor
    private MetadataAccessHome() {}
  }
}
