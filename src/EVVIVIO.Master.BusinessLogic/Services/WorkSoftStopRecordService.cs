using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Common;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// A soft stop of a work item, or of its work definition, is recorded as the soft stop flag of the
/// work item (see <see cref="WorkService.SoftStopWorkAsync"/>); the robot asks for it while it runs.
/// </summary>
public class WorkSoftStopRecordService : IWorkSoftStopRecordService
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public WorkSoftStopRecordService(IMasterDatabaseFactory databaseFactory)
    {
        _databaseFactory = databaseFactory;
    }

    /// <remarks>
    /// The flag stays on the work item once read, whatever <paramref name="removeRecord"/> says: the
    /// finish of the item reads it again to record the item as aborted.
    /// </remarks>
    public Task<bool> CheckActualSoftStopAsync(WorkItem workItem, bool removeRecord) =>
        _databaseFactory.QueryAsync<WorkItem, bool>(q => q.Where(i => i.Id == workItem.Id).Select(i => i.SoftStopFlag).FirstOrDefaultAsync(),
            user: SystemMasterUser.Create());
}
