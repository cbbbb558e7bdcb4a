/*
 * Line kinds as bytes: production 0, its backup 1, stage 2, test 3.
 */
namespace QUAREVIA.Market.Domain.Data
{
    public enum LineType : byte
    {
        Production,
        ProductionBackup,
        Stage,
        Test
    }
}
