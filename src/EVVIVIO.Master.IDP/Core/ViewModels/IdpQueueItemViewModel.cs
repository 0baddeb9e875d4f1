using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.IDP.Core.ViewModels;

/// <summary>
/// A row of an IDP process's queue on its details page.
/// </summary>
public record IdpQueueItemViewModel
{
    public long IdpQueueItemId { get; set; }
    public Guid Guid { get; set; }
    public string? FileName { get; set; }
    public IdpQueueItemStatus Status { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime? FinishedDate { get; set; }
}
