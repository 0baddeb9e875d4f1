namespace Master.ApiModels;

/// <summary>
/// The queue item created for a document uploaded to an IDP process.
/// </summary>
public class IdpFileUploadResult
{
    public Guid Guid { get; set; }
    public long Id { get; set; }
}
