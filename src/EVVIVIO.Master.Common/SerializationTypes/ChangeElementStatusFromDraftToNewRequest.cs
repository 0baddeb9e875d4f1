namespace EVVIVIO.Master.Common.SerializationTypes;

/// <summary>
/// A draft queue item to set to New, with input data merged into it.
/// </summary>
public class ChangeElementStatusFromDraftToNewRequest
{
    public long QueueItemId { get; set; }

    public Dictionary<string, object> Data { get; set; } = new();
}
