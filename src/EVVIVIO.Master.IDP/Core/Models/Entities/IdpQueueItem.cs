using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.IDP.Core.Models.Entities;

/// <summary>
/// A document waiting for, or done with, recognition in an IDP process.
/// </summary>
public class IdpQueueItem : IEntity
{
    public long Id { get; set; }
    public Guid Guid { get; set; }
    public long ProcessId { get; set; }
    public IdpProcess Process { get; set; } = null!;
    public long FileId { get; set; }
    public IdpFile File { get; set; } = null!;
    public IdpQueueItemStatus Status { get; set; }

    /// <summary>
    /// The recognition result (JSON of IdpTemplateResult); null until recognized.
    /// </summary>
    public string? ResultJson { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime? FinishedDate { get; set; }

    /// <summary>
    /// When a client took the finished result as the next one of its process; null until then.
    /// </summary>
    public DateTime? ResultTakenDate { get; set; }
}
