using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.Workflows.Core.Workflows;

public sealed class WorkflowAwaitingStateService(IMasterDatabaseFactory database) : IWorkflowAwaitingStateService
{
    public Task<List<WorkflowAwaitingState>> ListCurrentAwaitingStatesAsync(string activityTypeFullName) =>
        database.QueryAsync<WorkflowAwaitingState>(q => q.Where(s => s.ActivityTypeFullName == activityTypeFullName).OrderBy(s => s.Id).ToListAsync());

    public Task AddAsync(WorkflowAwaitingState state) => database.RunInTransactionAsync(async db =>
    {
        db.Insert(state);
        await db.CommitAsync();
    });

    public Task RemoveAsync(Guid workflowInstanceId, Guid activityId) => database.RunInTransactionAsync(async db =>
    {
        if (await db.FindAsync<WorkflowAwaitingState>(s => s.WorkflowInstanceId == workflowInstanceId && s.ActivityId == activityId) is { } state)
        {
            db.Delete(state);
            await db.CommitAsync();
        }
    });
}
