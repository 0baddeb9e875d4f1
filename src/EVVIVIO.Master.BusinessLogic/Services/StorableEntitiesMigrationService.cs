/*
 * Starts at most one storage migration per process and runs it in the background. The start call
 * looks up the warehouse setting chosen for the entity type, then claims a shared slot under a
 * lock. The background task resolves the migrator from its own scope and frees the slot when it
 * ends, however it ends. Stopping cancels the running token, and availability reports whether the
 * slot is free.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.StoredEntity;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Runs one migration at a time in the background: the stored files of an entity type move to the
/// warehouse setting chosen for that type (<see cref="WarehouseSettingToEntity"/>).
/// </summary>
public class StorableEntitiesMigrationService(IMasterDatabaseFactory database, IServiceScopeFactory scopes, ILogger<StorableEntitiesMigrationService> logger)
    : IStorableEntitiesMigrationService
{
    /// <summary>
    /// Static, so the gate and the running token are shared by every instance of the service in the
    /// process.
    /// </summary>
    private static readonly object Gate = new();
    private static CancellationTokenSource? _running;

    public async Task<bool> TryStartMigrationAsync(StorableEntitiesMigratorSettings settings)
    {
        var entity = settings.WarehouseEntity;
        // Looked up before the slot is claimed, so a type with no chosen warehouse throws and
        // never blocks later starts.
        var target = await database.QueryAsync<WarehouseSettingToEntity, WarehouseSetting?>(q => q
                         .Where(l => l.Entity == entity).Select(l => l.WarehouseSetting).FirstOrDefaultAsync())
                     ?? throw new ItemNotFoundException($"No warehouse is chosen for {entity}");
        CancellationTokenSource run;
        lock (Gate)
        {
            if (_running != null)
            {
                return false;
            }
            // Checked and set under the same lock, so two concurrent starts cannot both return
            // true.
            _running = run = new CancellationTokenSource();
        }

        // Not awaited: the method returns true at once. The run outlives the call, so the migrator
        // comes from a scope of its own that is disposed when the run ends.
        _ = Task.Run(async () =>
        {
            try
            {
                using var scope = scopes.CreateScope();
                await scope.ServiceProvider.GetRequiredService<IStorableEntitiesMigrator>().MigrateAsync(entity, target, run.Token);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Migration of the stored files of {Entity} failed", entity);
            }
            finally
            {
                // Freed in finally, so after a failure or a cancel the next migration can start.
                lock (Gate)
                {
                    _running = null;
                }
                run.Dispose();
            }
        });
        return true;
    }

    public Task StopMigrationAsync()
    {
        lock (Gate)
        {
            // Only signals the token; the slot stays taken until the running task reaches its
            // finally block.
            _running?.Cancel();
        }
        return Task.CompletedTask;
    }

    public Task<bool> MigrationIsAvailableAsync()
    {
        lock (Gate)
        {
            return Task.FromResult(_running == null);
        }
    }
}
