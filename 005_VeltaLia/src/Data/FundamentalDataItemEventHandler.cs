/*
 * Delegate signature for fundamental data events carrying FundamentalDataEventArgs.
 */
namespace VeltaLia.Data
{
	public delegate void FundamentalDataItemEventHandler(object sender, FundamentalDataEventArgs e);
}
