/*
 * Records one state change of a bundle: the previous state as text, the new state as a
 * BundleState, a numeric change date and the user.
 */
using Newtonsoft.Json;

namespace JalveLor.Bundle {

	public class StateHistory {
		[JsonProperty("previousState")]
		public string PreviousState { get; set; }

		[JsonProperty("newState")]
		public BundleState NewState { get; set; }

		[JsonProperty("changedDate")]
		public long ChangedDate { get; set; }

		[JsonProperty("changedByUser")]
		public string ChangedByUser { get; set; }
	}

}
