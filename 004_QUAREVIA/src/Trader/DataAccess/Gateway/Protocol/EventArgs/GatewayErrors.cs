using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.EventArgs
{
	/// <summary>
	/// ErrorCodes specific to the Gateway.
	/// </summary>
	public enum GatewayErrors
	{
		/// <summary>
		/// Base value for server-specific messages.
		/// </summary>
		SM_BASE_ERROR = 666,
		/// <summary>
		/// The gateway could not understand the query request. The request was valid XML and the query was nonempty.
		/// </summary>
		ERROR_Q_BROKEN = SM_BASE_ERROR,
		/// <summary>
		/// The query request was not a legal XML string.
		/// </summary>
		ERROR_Q_BAD_FORMED_XML,
		/// <summary>
		/// The request didn't have a request name that allowed the query manager to respond appropriately to the request.
		/// </summary>
		ERROR_Q_NOT_UNIQUE,
		/// <summary>
		/// A problem occured (probably in formatting the request) making an Inter-process call.
		/// </summary>
		ERROR_QP_IPC_MESSAGE_CREATION_PROBLEM,

		/// <summary>
		/// The query request was for an account for which this client was not authorized to have access.
		/// </summary>
		ERROR_QP_ACCESS_NOT_AUTHORIZED,

		/// <summary>
		/// The order router could not understand the request in some way.
		/// </summary>
		ERROR_OP_RNR_BROKEN = 676,
		/// <summary>
		/// The client tried to send a request to an account that wasn't subscribed to by their trader ID via
		/// AllowedAccountsRequest message.
		/// </summary>
		ERROR_OP_NOT_SUBSCRIBED,
		/// <summary>
		/// The order router could not format the request for sending to some other process.
		/// </summary>
		ERROR_OP_IPC_MESSAGE_CREATION_PROBLEM,
		/// <summary>
		/// The order router tried to send a request to some other process and failed.
		/// </summary>
		ERROR_OP_IPC_PROBLEM,
		/// <summary>
		/// The order router tried to connect to some other process and failed.
		/// </summary>
		ERROR_OP_IPC_CONNECTION_PROBLEM,
		/// <summary>
		/// The order router could not process this request.
		/// </summary>
		ERROR_OP_RAR_ORDER_PROCESSING_FAILURE,
		/// <summary>
		/// A compound order was being routed to more than one account.
		/// </summary>
		ERROR_OP_MULTIPLE_ACCOUNTS_IN_COMPOUND_ORDER,
		/// <summary>
		/// Sent when the Gateway is shutting down pending orders. Orders in progress should be
		/// queried to determine their current state.
		/// </summary>
		ERROR_OP_PENDING_ORDER_TIMED_OUT,
		/// <summary>
		/// Tells the client that they've sent too many order requests in too short a period of time.
		/// </summary>
		ERROR_OP_ORDER_RATE_EXCEEDED,
		/// <summary>
		/// An error occurred in parsing an order request message.
		/// </summary>
		ERROR_OP_ORDER_USER_REQUEST_PROBLEM,

		/// <summary>
		/// This client is not allowed to receive market data for this instrument.
		/// </summary>
		ERROR_G_ACCESS_NOT_AUTHORIZED = 707,
		/// <summary>
		/// Gateway was unable to parse incoming request as XML.
		/// </summary>
		ERROR_G_FAILED_TO_PARSE,
		/// <summary>
		/// The specified symbol was not recognized by the gateway.
		/// </summary>
		ERROR_MD_NOT_RECOGNIZABLE,
		/// <summary>
		/// Gateway experienced an exception while processing an request.
		/// </summary>
		ERROR_G_EXCEPTION,
	}

	/// <summary>
	/// Enumeration of possible QueryManager Errors (not all are used, nor are all reachable).
	/// </summary>
	public enum QueryManagerErrors 
	{
		/// <summary/>
		QM_S_OK = 0,
		/// <summary/>
		QM_E_INTERNAL = 1,
		/// <summary/>
		QM_E_INTERNAL_DB,
		/// <summary/>
		QM_E_OLEDB, /* ole driver error */
		/// <summary/>
		QM_E_BAD_QUERY, /* bad query request */
		/// <summary/>
		QM_E_SHUTDOWN, /* query manager closing down */
		/// <summary/>
		QM_E_DELIVERY, /* TCP DataPath delivery failure (too many just disconnected) */
		/// <summary/>
		QM_E_INVALID_PARAMS, /* Required parameters missing */
	} 
}
