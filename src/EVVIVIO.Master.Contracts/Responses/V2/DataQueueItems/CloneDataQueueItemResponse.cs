/*
 * Returns the id of the data queue item that a clone made.
 */
namespace EVVIVIO.Master.Contracts.Responses.V2.DataQueueItems;

public class CloneDataQueueItemResponse
{
    public long NewDataQueueItemId { get; set; }
}
