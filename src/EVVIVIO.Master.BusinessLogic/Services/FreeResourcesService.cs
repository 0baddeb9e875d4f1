using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Master.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// At start-up of a single node, ends the work items that a previous run left deploying or running:
/// their agents and licences were held in that run's memory, so no run can report them finished.
/// In a cluster other nodes may still run them, so nothing is touched.
/// </summary>
public class FreeResourcesService : IFreeResourcesService
{
    public const string RestartResult = "Aborted: the server restarted while the work item was running.";

    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IConfiguration _configuration;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly ILogger<FreeResourcesService> _logger;

    public FreeResourcesService(IMasterDatabaseFactory databaseFactory, IConfiguration configuration,
        IDateTimeProvider dateTimeProvider, ILogger<FreeResourcesService> logger)
    {
        _databaseFactory = databaseFactory;
        _configuration = configuration;
        _dateTimeProvider = dateTimeProvider;
        _logger = logger;
    }

    public async Task StartAsync()
    {
        if (_configuration.IsCluster())
        {
            return;
        }

        var leftRunning = await _databaseFactory.QueryAsync<WorkItem>(items => items
            .Where(i => i.WorkStatus == WorkStatus.InDeploy || i.WorkStatus == WorkStatus.InWork)
            .ToListAsync());
        if (leftRunning.Count == 0)
        {
            return;
        }

        await _databaseFactory.RunInTransactionAsync(async unitOfWork =>
        {
            foreach (var item in leftRunning)
            {
                item.WorkStatus = WorkStatus.Aborted;
                item.ExecutionEndTime = _dateTimeProvider.Now;
                item.ExecutionResult = RestartResult;
                unitOfWork.Update(item);
            }
            await unitOfWork.CommitAsync();
        });
        _logger.LogWarning("{Count} work items left running by the previous run were aborted", leftRunning.Count);
    }
}
