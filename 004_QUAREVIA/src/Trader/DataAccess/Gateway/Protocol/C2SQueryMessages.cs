using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
	/// <summary>
	/// Represents the factory to create gateway messages which are sent to a gateway server.
	/// </summary>
	public abstract class GatewayRequestMessage
	{
		/// <summary>
		/// The server session id.
		/// </summary>
		public Int32 SessionId;

		/// <summary>
		/// In derived classes stores client message.
		/// </summary>
		protected GatewayClientToServer.RequestBase ClientToServerItem;

		/// <summary>
		/// Creates gateway XML command corresponding the gateway message.
		/// </summary>
		/// <returns>Instance of a <see cref="GatewayXmlRoot"/> whose contain gateway XML command.</returns>
		protected virtual GatewayXmlRoot CreateDoc()
		{
			GatewayXmlRoot xmlDoc = new GatewayXmlRoot();

			GatewayClientToServer clientToServer = new GatewayClientToServer();
			xmlDoc.Item = clientToServer;

			// Invariant culture keeps the session id as plain digits.
			clientToServer.SessionId = SessionId.ToString(System.Globalization.CultureInfo.InvariantCulture);
			clientToServer.Item = ClientToServerItem;
			return xmlDoc;
		}

		/// <summary>
		/// Returns the XmlRoot element of gateway command for this client message.
		/// </summary>
		/// <returns>The XmlRoot element of gateway command for this client message.</returns>
		public GatewayXmlRoot GetXmlRoot()
		{
			// Each call builds a new document.
			return CreateDoc();
		}
	}

	/// <summary>
	/// Abstract class for a gateway query messages which sends as a client to a gateway server.
	/// </summary>
	public abstract class C2SQueryMessage : GatewayRequestMessage
	{
		/// <summary>
		/// Unique message identifier.
		/// </summary>
		public Guid MessageId;

		/// <summary>
		/// Stores message internal view in derived classes.
		/// </summary>
		protected Object _rawMessage;

		/// <summary>
		/// Initializes the object which contains server request command query.
		/// </summary>
		protected C2SQueryMessage()
		{
			_rawMessage = null;
			// The id is fixed per instance, so repeated GetXmlRoot calls send the same QueryId.
			MessageId = Guid.NewGuid();
		}

		/// <summary>
		/// Creates gateway XML command corresponding the gateway message.
		/// </summary>
		/// <returns>Instance of a <see cref="GatewayXmlRoot"/> whose contain gateway XML command.</returns>
		protected override GatewayXmlRoot CreateDoc()
		{
			GatewayQuery gatewayQuery = new GatewayQuery();
			gatewayQuery.QueryId = MessageId.ToString();
			gatewayQuery.Item = _rawMessage;
			// A subclass must set _rawMessage before calling this, because it is copied into the
			// query here.
			ClientToServerItem = gatewayQuery;
			return base.CreateDoc();
		}

		/// <summary>
		/// Creates row column description in a query.
		/// </summary>
		/// <param name="columnName">Column name to return values of.</param>
		/// <returns>QLists column.</returns>
		protected static QCOLUMNType createColumn(String columnName)
		{
			return new QCOLUMNType { name = columnName };
		}

		/// <summary>
		/// Creates row column description in a query specified with sortDirection sorting.
		/// </summary>
		/// <param name="columnName">Column name to return values of.</param>
		/// <param name="sortDirection">Sorting direction for the column.</param>
		/// <returns>QLists column.</returns>
		protected QSORTCOLType createSortColumn(String columnName, QSORTCOLTypeDir sortDirection)
		{
			return new QSORTCOLType { colname = columnName, dir = sortDirection };
		}

		/// <summary>
		/// Creates query expression object.
		/// </summary>
		/// <param name="column">Column name to test values of.</param>
		/// <param name="expressionValue">Value used to test a column.</param>
		/// <param name="operation">Symbol of expression operation.</param>
		/// <returns>Query expression object.</returns>
		protected static QFLTEXPRType createExpressionWithLeaf(String column, String expressionValue, QFLTLEAFTypeLeafop operation)
		{
			return new QFLTEXPRType { Item = createLeaf(column, expressionValue, operation) };
		}

		/// <summary>
		/// Creates leaf object to be included into the more then one level expression.
		/// </summary>
		/// <param name="column">Column name to test values of.</param>
		/// <param name="expressionValue">Value used to test a column.</param>
		/// <param name="operation">Symbol of expression operation.</param>
		/// <returns>Query leaf object.</returns>
		protected static QFLTLEAFType createLeaf(String column, String expressionValue, QFLTLEAFTypeLeafop operation)
		{
			return new QFLTLEAFType { colname = column, leafop = operation, value = expressionValue };
		}
	}
}
