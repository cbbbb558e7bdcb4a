namespace QUAREVIA.Trader.DataAccess.Network
{
    /// <summary>NETS subsystem numbers of the servers the client connects to.</summary>
    public enum Subsystems
    {
        DataServer = 2,
        Gateway = 4
    }
}
