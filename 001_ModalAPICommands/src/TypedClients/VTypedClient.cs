#nullable enable
#pragma warning disable // Disable all warnings
namespace Modal.API.Commands.TypedClients {
	using System;
	using System.Collections.Immutable;

	using System.Linq.Expressions;

	using V.DB;
	using V.DB.PubSub;
	using V.Json;

	using Modal.API.Commands.Models;
	using Modal.API.Commands.Util;
	
	
	/// <summary>Base class for typed VHub clients</summary>
	public abstract class VTypedClient: IDisposable {
		/// <summary>The hub type of this client</summary>
		public abstract VHubType Type {get;}
		
		/// <summary>Creates a new VHub client</summary>
		public VTypedClient(IVClient baseClient, string publishChannel, string subscribeChannel) {
			this.BaseClient = baseClient;
			// An unset publish channel becomes "1" and an unset subscribe channel becomes "*",
			// which means all channels.
			this.PublishChannel = Extensions.ToKey(publishChannel, "1");
			this.SubscribeChannel = Extensions.ToKey(subscribeChannel, "*");
		}
		
		/// <summary>Gets the base client</summary>
		public IVClient BaseClient {get;}
		
		/// <summary>The publish channel</summary>
		public string PublishChannel {get;}
		
		/// <summary>The subscribe channel</summary>
		public string SubscribeChannel {get;}
		
		/// <summary>
		/// Disposing a typed client also disposes the shared base client, so other typed clients
		/// built on it stop working.
		/// </summary>
		public virtual void Dispose() {
			BaseClient.Dispose();
		}
	}
}
#pragma warning restore
