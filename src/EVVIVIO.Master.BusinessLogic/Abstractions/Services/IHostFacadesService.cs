using Host = EVVIVIO.Master.Common.Models.Entities.Host;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IHostFacadesService
{
    /// <summary>
    /// The host with the given id; throws when there is none.
    /// </summary>
    Task<Host> GetByHostIdAsync(long hostId);
}
