using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using EVVIVIO.Master.Workflows.Services.Contracts;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.Workflows.Services;

public class WorkflowResourcesCleaner : IWorkflowResourcesCleaner
{
    private const string Comment = "Stopped: the server was restarted during the run";

    private readonly IMasterDatabaseFactory _database;

    public WorkflowResourcesCleaner(IMasterDatabaseFactory database)
    {
        _database = database;
    }

    public async Task CleanAsync()
    {
        var now = DateTime.UtcNow;
        var runs = await _database.QueryAsync<WorkflowHistory, List<Guid>>(q => q.Where(h => h.Status == WorkflowStatuses.Executing).Select(h => h.Id).ToListAsync());
        var schemas = await _database.QueryAsync<WorkflowSchema, List<long>>(q => q.Where(s => s.LastStatus == WorkflowStatuses.Executing).Select(s => s.Id).ToListAsync());
        await _database.RunInTransactionAsync(async db =>
        {
            foreach (var id in runs)
            {
                var run = await db.FindAsync<WorkflowHistory>(h => h.Id == id);
                run!.Status = WorkflowStatuses.Stopped;
                run.EndTime = now;
                run.Comment = Comment;
            }

            foreach (var id in schemas)
            {
                var schema = await db.FindAsync<WorkflowSchema>(s => s.Id == id);
                schema!.LastStatus = WorkflowStatuses.Stopped;
                schema.LastEndTime = now;
            }

            await db.CommitAsync();
        });
    }
}
