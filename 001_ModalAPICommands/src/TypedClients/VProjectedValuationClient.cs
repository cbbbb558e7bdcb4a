#nullable enable
#pragma warning disable // Disable all warnings
namespace Modal.API.Commands.TypedClients {
	using System.Collections.Immutable;

	using System.Linq.Expressions;

	using V.DB;
	using V.DB.PubSub;
	using V.Json;

	using Modal.API.Commands.Models;
	using Modal.API.Commands.Util;
	using Modal.OMS.Models;
	
	/// <summary>Forms a contract between Suppliers and consumers of valuation data</summary>
	public class VProjectedValuationClient: VValuationClient<ProjectedValuationSummary> {
		/// <summary>
		/// Carries projected valuation summaries on the ProjectedValuation hub type.
		/// </summary>
		public VProjectedValuationClient(IVClient baseClient, string? publishChannel = null, string? subscribeChannel = null): base(VHubType.ProjectedValuation, baseClient, publishChannel, subscribeChannel) {}	}
}
#pragma warning restore
