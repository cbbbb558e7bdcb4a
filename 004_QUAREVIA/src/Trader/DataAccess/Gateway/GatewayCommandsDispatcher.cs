using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
	/// <summary>
	/// Gateway commands dispatcher.
	/// </summary>
	internal sealed class GatewayCommandsDispatcher
	{
		private readonly LinkedList<IGatewayCommand> _commands = new LinkedList<IGatewayCommand>();

		/// <summary>
		/// Adds the command to a list of known commands.
		/// </summary>
		/// <param name="gatewayCommand">The gateway command to add.</param>
		public void AddCommand(IGatewayCommand gatewayCommand)
		{
			lock (_commands)
			{
				_commands.AddLast(gatewayCommand);
			}
		}

		/// <summary>
		/// Dispatches the specified command based on a tag within the command.
		/// </summary>
		/// <param name="gatewayXmlRoot">The root element for Gateway XMLs.</param>
		/// <returns>Whether or not a gateway command matching a command based on a tag within the command was found to dispatch.</returns>
		public bool Dispatch(GatewayXmlRoot gatewayXmlRoot)
		{
			GatewayServerToClient gatewayServerToClient = gatewayXmlRoot.Item as GatewayServerToClient;
			if(gatewayServerToClient == null)
			{
				// Only server-to-client items are dispatched; any other root reports no match.
				return false;
			}

			// Dispatch the specified command based on a tag within the command
			// Holds _commands lock during whole dispatching process - some handlers do processing requiring this lock
			lock(_commands)
			{
				// Commands are tried in the order added; the first that accepts the reply is
				// removed and dispatch stops, so one reply completes at most one command.
				for (LinkedListNode<IGatewayCommand> currentNode = _commands.First; currentNode != null; currentNode = currentNode.Next)
				{
					if(currentNode.Value.DispatchResponse(gatewayServerToClient.Item))
					{
						_commands.Remove(currentNode);
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Clears the _gatewayCommands collection
		/// </summary>
		public void Clear()
		{
			lock (_commands)
			{
				_commands.Clear();
			}
		}

		/// <summary>
		/// Gets command count.
		/// </summary>
		public int Count
		{
			get { return _commands.Count; }
		}
	}
}
