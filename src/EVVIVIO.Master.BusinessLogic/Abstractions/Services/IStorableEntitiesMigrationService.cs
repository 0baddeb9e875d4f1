using EVVIVIO.Master.BusinessLogic.Abstractions.Models.StoredEntity;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Moves stored files of an entity type to the warehouse configured for it.
/// </summary>
public interface IStorableEntitiesMigrationService
{
    /// <summary>
    /// false when a migration is already running.
    /// </summary>
    Task<bool> TryStartMigrationAsync(StorableEntitiesMigratorSettings settings);

    Task StopMigrationAsync();

    Task<bool> MigrationIsAvailableAsync();
}
