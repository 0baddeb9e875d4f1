/*
 * Input naming a queue item and its comment; here the id is ItemId, not Id.
 */
namespace EVVIVIO.Master.Common.SerializationTypes;

public class QueueItemCommentApiInputData
{
    public long ItemId { get; set; }

    public string? Comment { get; set; }
}
