using System.Text.Json.Serialization;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

/// <summary>
/// The value a selector parameter holds, one record for each kind of choice.
/// </summary>
public abstract record SelectorData
{
    public record GuidData : SelectorData
    {
        public Guid Value { get; set; }
    }

    public record LongData : SelectorData
    {
        public long Value { get; set; }
    }

    public record StringData : SelectorData
    {
        public string Value { get; set; }
    }

    public record ActivityResultParameterData : SelectorData
    {
        public ActivityResultParameter Result { get; set; }

        [JsonIgnore]
        public ActivityResultParameter Value => Result;
    }

    public record HttpRequestContentTypeData : SelectorData
    {
        public HttpRequestContentType ContentType { get; set; }

        /// <summary>
        /// The media type, e.g. "application/json".
        /// </summary>
        [JsonIgnore]
        public string Value => HttpRequestConfig.GetContentTypeString(ContentType);
    }

    public record HttpRequestMethodData : SelectorData
    {
        public HttpRequestMethod RequestMethod { get; set; }

        /// <summary>
        /// The method as HTTP spells it, e.g. "GET".
        /// </summary>
        [JsonIgnore]
        public string Value => RequestMethod.ToString().ToUpperInvariant();
    }

    public record QueueItemPriorityData : SelectorData
    {
        public QueueItemPriority Priority { get; set; }

        [JsonIgnore]
        public int Value => (int)Priority;
    }

    public record QueueItemStatusData : SelectorData
    {
        public QueueItemStatus Status { get; set; }

        [JsonIgnore]
        public int Value => (int)Status;
    }

    public record QueueItemStatusProcessingData : SelectorData
    {
        public QueueItemStatusProcessing ItemStatus { get; set; }

        [JsonIgnore]
        public int Value => (int)ItemStatus;
    }
}
