using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.ExternalServicesProxy;

/// <summary>
///	Describes the response provided from the backend server whenever an ActivateContractRequest was sent.
/// </summary>
/// <seealso cref="ActivateContractRequest" />
public record ActivateContractResponse
{
    /// <summary>
    /// The value returned by the backend server if the ActivateContractRequest has been successfully processed or not. If not the cause of failure will be described.
    /// </summary>
    [JsonProperty(nameof(ReturnCode))]
    public int ReturnCode { get; set; } = 0;

    /// <summary>
    /// A human-readable return message that may be send by the backend server along with the ReturnCode. There may be additional information regarding the result of a request being sent along with. Returns an empty string by default to prevent NullReferenceExceptions.
    /// </summary>
    [JsonProperty(nameof(ReturnMessage))]
    public string ReturnMessage { get; set; } = string.Empty; // NOTE: Initialize with empty string to prevent NullReferenceException

    /// <summary>
    /// An indicator that may return True or False depending on whether there already exists an active contract assigned to the user's account. This further provides the ability to send an ActivateContractRequest without the need for a PaymentToken while the Robot is already using an active contract.
    /// </summary>
    [JsonProperty(nameof(HasActiveContract))]
    public bool HasActiveContract { get; set; } = false;
}
