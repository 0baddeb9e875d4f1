using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.Common.Models.CustomQueryModels;

/// <summary>
/// A row of the query that lists the IDP queue items of a process with their file names.
/// </summary>
public class IdpQueueCustomQueryResultItem
{
    public long IdpQueueItemId { get; set; }
    public Guid Guid { get; set; }
    public string? FileName { get; set; }
    public IdpQueueItemStatus Status { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime? FinishedDate { get; set; }
}
