/*
 * Input naming the queue item to cancel and an optional comment.
 */
namespace EVVIVIO.Master.Common.SerializationTypes;

public class QueueItemCancelApiInputData
{
    public long Id { get; set; }

    public string? Comment { get; set; }
}
