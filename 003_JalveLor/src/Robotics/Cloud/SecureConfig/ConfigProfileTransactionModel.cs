namespace JalveLor.Robotics.Cloud.SecureConfig;

/// <summary>
/// Answer to a begin-transaction call: the id that the matching end call takes, and where the
/// data is uploaded when it goes to the blob store.
/// </summary>
public class ConfigProfileTransactionModel
{
    public string TransactionId { get; set; }

    public string UploadUrl { get; set; }
}
