using EVVIVIO.Master.BusinessLogic.Abstractions.Models.StoredEntity;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Moves stored files to the warehouse (job J37, with the warehouse services).
/// </summary>
public class StorableEntitiesMigrationService : IStorableEntitiesMigrationService
{
    public Task<bool> TryStartMigrationAsync(StorableEntitiesMigratorSettings settings) => throw new NotImplementedException();

    public Task StopMigrationAsync() => throw new NotImplementedException();

    public Task<bool> MigrationIsAvailableAsync() => throw new NotImplementedException();
}
