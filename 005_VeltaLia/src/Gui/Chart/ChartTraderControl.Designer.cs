using System.Windows.Forms;
using VeltaLia.Strategy;

namespace VeltaLia.Gui.Chart
{
	internal partial class ChartTraderControl : System.Windows.Forms.UserControl
	{
		internal System.Windows.Forms.Button btnBuyMarket;
		internal System.Windows.Forms.Button btnSellMarket;
		internal System.Windows.Forms.Button btnBuyAsk;
		internal System.Windows.Forms.Button btnSellAsk;
		internal System.Windows.Forms.Button btnBuyBid;
		internal System.Windows.Forms.Button btnSellBid;
		internal System.Windows.Forms.Button btnClose;
		internal System.Windows.Forms.Button btnReverse;
		internal System.Windows.Forms.CheckBox chkDirectChartEntry;
		internal System.Windows.Forms.GroupBox grpOrderEntryMode;
		internal System.Windows.Forms.RadioButton rdbDynamic;
		internal System.Windows.Forms.RadioButton rdbAlwaysBuy;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button btnSelectStrategy;
		internal System.Windows.Forms.ComboBox cboStrategy;
		internal System.Windows.Forms.ComboBox cboAccount;
		private System.Windows.Forms.Label label5;
		internal QuantityUpDown nudQuantity;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label lblPosition;
		private System.Windows.Forms.Label lblAverageEntry;
		private System.Windows.Forms.Label lblProfitLoss;

		internal RadioButton rdbAlwaysSell;
		internal Button btnChartTraderVisible;
		private Label lblAskPrice;
		private Label lblBidPrice;
		private Label lblAskVolume;
		private Label lblBidVolume;
    private Label lblSimOrder;
    private Label lblOco;
	}
}
