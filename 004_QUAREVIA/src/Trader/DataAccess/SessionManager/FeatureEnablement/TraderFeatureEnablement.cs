/*
 * Holds one enablement as an immutable record: the constructor sets all five values and the
 * private setters keep them fixed afterwards. FeatureEnablementsManagerImpl matches on Name and
 * ORs InfoBit into its masks.
 */
namespace QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement
{
    /// <summary>A feature the SmartClient web service enables for the trader.</summary>
    public sealed class TraderFeatureEnablement
    {
        public TraderFeatureEnablement(int id, int groupId, string name, int infoBit, int infoGroup)
        {
            Id = id;
            GroupId = groupId;
            Name = name;
            InfoBit = infoBit;
            InfoGroup = infoGroup;
        }

        public int Id { get; private set; }
        public int GroupId { get; private set; }
        public string Name { get; private set; }
        public int InfoBit { get; private set; }
        public int InfoGroup { get; private set; }
    }
}
