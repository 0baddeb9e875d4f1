using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.IDP.Core.Models.Entities;

/// <summary>
/// A named IDP process: documents sent to it are recognized with its template.
/// </summary>
public class IdpProcess : IEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public long TemplateId { get; set; }
    public IdpTemplate Template { get; set; } = null!;

    /// <summary>
    /// Image processing options (JSON of ImageProcessingOptions).
    /// </summary>
    public string? ImageProcessingString { get; set; }
    public IdpProcessStatus Status { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }

    /// <summary>
    /// The files queued for the process.
    /// </summary>
    public ICollection<IdpQueueItem> QueueItems { get; set; } = new List<IdpQueueItem>();
}
