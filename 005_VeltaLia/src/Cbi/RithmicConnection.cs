/*
 * Connection targets chosen through IHostedOptions.RithmicConnection, with implicit values from
 * zero in declaration order.
 */
namespace VeltaLia.Cbi
{
	public enum RithmicConnection
	{
		Rithmic01, 
        Rithmic01AggregatedData,
        Rithmic01Colocation75,
        Rithmic01PaperTrading,
        Rithmic01PaperTradingAggregatedData,
        Rithmic01Test,
        LorbezaTraderPaperTrading
	}
}
