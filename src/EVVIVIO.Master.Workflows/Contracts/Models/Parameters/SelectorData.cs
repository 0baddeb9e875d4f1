namespace EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

/// <summary>
/// The value a selector parameter holds, one record for each kind of choice.
/// </summary>
public abstract record SelectorData
{
    public record GuidData : SelectorData
    {
        public Guid Value { get; init; }
    }

    public record LongData : SelectorData
    {
        public long Value { get; init; }
    }

    public record StringData : SelectorData
    {
        public string Value { get; init; }
    }

    public record ActivityResultParameterData : SelectorData
    {
        public ActivityResultParameter Value { get; init; }
    }

    public record HttpRequestContentTypeData : SelectorData
    {
        public string Value { get; init; }
    }

    public record HttpRequestMethodData : SelectorData
    {
        public string Value { get; init; }
    }

    public record QueueItemPriorityData : SelectorData
    {
        public int Value { get; init; }
    }

    public record QueueItemStatusData : SelectorData
    {
        public int Value { get; init; }
    }

    public record QueueItemStatusProcessingData : SelectorData
    {
        public int Value { get; init; }
    }
}
