using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;
using EVVIVIO.Master.Workflows.Contracts.Models.Schemas;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using EVVIVIO.Master.Workflows.Core.Data.Serializers;
using EVVIVIO.Master.Workflows.Core.Engine;
using EVVIVIO.Master.Workflows.Core.Exceptions;
using EVVIVIO.Master.Workflows.Services.Contracts;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.Workflows.Services;

/// <summary>
/// Workflow schemas the user's access groups allow: existence, access info, the grid list, a new
/// schema holding a Start activity, deletion (kept as deleted, refused while it runs).
/// </summary>
public class WorkflowSchemaService : IWorkflowSchemaService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;
    private readonly ActivityRegistry _registry;

    public WorkflowSchemaService(IMasterDatabaseFactory database, IMasterUser user, ActivityRegistry registry)
    {
        _database = database;
        _user = user;
        _registry = registry;
    }

    public Task<bool> CheckIfExistsAsync(long id) => _database.HasAnyAsync<WorkflowSchema>(s => s.Id == id && !s.IsDeleted, _user);

    public Task<WorkflowSchemaBaseInfo> GetBaseInfoByIdAsync(long id) => GetByIdAsync(id);

    public async Task<WorkflowSchemaBaseInfo> GetByIdAsync(long id) =>
        await _database.QueryAsync<WorkflowSchema, WorkflowSchemaBaseInfo?>(q => q
            .Where(s => s.Id == id && !s.IsDeleted)
            .Select(s => new WorkflowSchemaBaseInfo { Id = s.Id, AccessGroupId = s.AccessGroupId })
            .FirstOrDefaultAsync(), user: _user)
        ?? throw new ItemNotFoundException($"Workflow {id} not found");

    public Task<long> CreateEmptyAsync(string name, string description) =>
        CreateAsync(new WorkflowSchemaModelCreate { Name = name, Description = description, ActivitySequence = new ActivitySequenceModel { Activities = [new ActivityModel()] } });

    /// <exception cref="NotAuthorizedException">the user may not create workflows in the access group</exception>
    public async Task<long> CreateAsync(WorkflowSchemaModelCreate model)
    {
        if (!await _user.CheckAccessGroupAsync(model.AccessGroupId))
        {
            throw new NotAuthorizedException($"No access to access group {model.AccessGroupId}");
        }

        var start = _registry.Find(typeof(StartActivity).FullName)!.Definition;
        foreach (var activity in model.ActivitySequence.Activities.Where(a => string.IsNullOrEmpty(a.UniqueName)))
        {
            activity.Id = Guid.NewGuid();
            activity.Name = start.Name;
            activity.UniqueName = start.UniqueName;
            activity.Metadata = ActivityMetadata.DefaultActivityMetadata(start);
        }

        var schema = new WorkflowSchema
        {
            Name = model.Name,
            Description = model.Description,
            AccessGroupId = model.AccessGroupId,
            ActivitySequence = ActivitySequenceSerializer.Serialize(model.ActivitySequence),
            CreatedOn = DateTime.UtcNow,
        };
        await _database.RunInTransactionAsync(async db =>
        {
            db.Insert(schema);
            await db.CommitAsync();
        });
        return schema.Id;
    }

    public async Task<IReadOnlyList<WorkflowListItem>> ListAsync() =>
        await _database.QueryAsync<WorkflowSchema, List<WorkflowListItem>>(q => q
            .Where(s => !s.IsDeleted)
            .OrderBy(s => s.Name).ThenBy(s => s.Id)
            .Select(s => new WorkflowListItem { Id = s.Id, Name = s.Name, Description = s.Description, Status = s.LastStatus ?? WorkflowStatuses.Ready })
            .ToListAsync(), user: _user);

    /// <exception cref="WorkflowEditRunningException">the workflow runs</exception>
    public async Task DeleteAsync(long id)
    {
        await GetByIdAsync(id);
        await _database.RunInTransactionAsync(async db =>
        {
            var schema = await db.FindAsync<WorkflowSchema>(s => s.Id == id) ?? throw new ItemNotFoundException($"Workflow {id} not found");
            if (schema.LastStatus == WorkflowStatuses.Executing)
            {
                throw new WorkflowEditRunningException($"Workflow {schema.Name} runs and cannot be deleted.");
            }

            schema.IsDeleted = true;
            schema.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync();
        });
    }
}
