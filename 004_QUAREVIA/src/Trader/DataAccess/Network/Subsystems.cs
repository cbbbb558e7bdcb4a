namespace QUAREVIA.Trader.DataAccess.Network
{
    /// <summary>NETS subsystem numbers of the servers the client connects to.</summary>
    public enum Subsystems
    {
        DataServer = 2,
        InstrumentMetadataServer = 3,
        Gateway = 4
    }
}
