namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// State of a document in the IDP queue.
/// </summary>
public enum IdpQueueItemStatus
{
    Created,
    Pending,
    InProcess,
    Complete,
    CompleteWithError,
}
