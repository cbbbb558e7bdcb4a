/*
 * Plain account records: a trader's account and name, the accounts a user or a partner manages,
 * and per-account, per-symbol position and valuation summaries. The committed and projected
 * subclasses add no members and differ only by their type, so a summary's kind is carried by its
 * class, not by a field.
 */
namespace Modal.OMS.Models
{
    public class Trader
    {
        public int Account { get; set; }
        public string Name { get; set; }
    }

    public class UserManagedAccounts
    {
        public string User { get; set; }
        public int[] Accounts { get; set; }
    }

    public class PartnerManagedAccount
    {
        public string Partner { get; set; }
        public int ProductCode { get; set; }
        public int Account { get; set; }
    }

    public class PositionSummary
    {
        public int Account { get; set; }
        public string Symbol { get; set; }
        public long Qty { get; set; }
        public double AveragePrice { get; set; }
    }

    public class CommittedPositionSummary : PositionSummary { }
    public class ProjectedPositionSummary : PositionSummary { }

    public class ValuationSummary
    {
        public int Account { get; set; }
        public string Symbol { get; set; }
        public double Value { get; set; }
    }

    public class CommittedValuationSummary : ValuationSummary { }
    public class ProjectedValuationSummary : ValuationSummary { }
}
