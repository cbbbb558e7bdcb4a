/*
 * Builds the parameterless gateway request that logs the client off.
 */
namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
	internal sealed class LogoffMessage : GatewayRequestMessage
	{
		protected override GatewayXmlRoot CreateDoc()
		{
			GatewayLogOff logOffXML = new GatewayLogOff();

			ClientToServerItem = logOffXML;

			return base.CreateDoc();
		}
	}
}
