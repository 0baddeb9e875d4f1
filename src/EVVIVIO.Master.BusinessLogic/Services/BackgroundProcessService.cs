using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Records of long-running background processes, kept in the database so every node sees them.
/// </summary>
public class BackgroundProcessService : IBackgroundProcessService
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public BackgroundProcessService(IMasterDatabaseFactory databaseFactory)
    {
        _databaseFactory = databaseFactory;
    }

    public Task AddProcessAsync(BackgroundAction action, string parameters, string login, BackgroundProcessState state) =>
        _databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Insert(new BackgroundProcess { Action = action, Parameters = parameters, Login = login, State = state });
            await db.CommitAsync();
        });

    /// <summary>
    /// The oldest process of the action still waiting to run.
    /// </summary>
    public Task<BackgroundProcess?> GetNewProcessAsync(BackgroundAction action) =>
        _databaseFactory.QuerySingleAsync<BackgroundProcess>(q => q
            .Where(p => p.Action == action && p.State == BackgroundProcessState.New)
            .OrderBy(p => p.Id)
            .FirstOrDefaultAsync());
}
