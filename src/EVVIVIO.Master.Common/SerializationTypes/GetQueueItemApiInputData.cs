namespace EVVIVIO.Master.Common.SerializationTypes;

/// <summary>
/// Which item to take from a named queue; a null value filters nothing.
/// </summary>
public class GetQueueItemApiInputData
{
    public string QueueName { get; set; } = null!;

    public string? Reference { get; set; }

    public int? Priority { get; set; }

    public string? Comment { get; set; }

    public bool? UseReferenceStartsWith { get; set; }
}
