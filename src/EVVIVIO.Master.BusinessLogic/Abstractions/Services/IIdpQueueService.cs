using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.IDP.Core.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// The queue of documents waiting for IDP recognition.
/// </summary>
public interface IIdpQueueService
{
    Task<IdpQueueItem> AddItem(long processId, IdpFile file);

    Task<IdpQueueItem?> GetItem(Guid queueItemGuid, CancellationToken cancellationToken);

    Task<IdpQueueItem?> GetItem(long id, CancellationToken cancellationToken);

    /// <summary>
    /// The next finished item of the named process in either of the given states.
    /// </summary>
    Task<IdpQueueItem?> GetItem(IdpQueueItemStatus status, IdpQueueItemStatus alternativeStatus, CancellationToken cancellationToken, string processName);
}
