using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using EVVIVIO.Master.Workflows.Core.Data.Serializers;
using EVVIVIO.Master.Workflows.Core.Engine;
using EVVIVIO.Master.Workflows.Core.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// Workflows as the designer, the screens, the scheduler and MCP handle them: reading and saving
/// (a running workflow is not changed; the activity sequence must be runnable), the activities on
/// offer, and running and stopping through the engine.
/// </summary>
public class WorkflowListService : IWorkflowListService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;
    private readonly ActivityRegistry _registry;
    private readonly WorkflowRunner _runner;
    private readonly IMasterUserCacheService _userCache;

    public WorkflowListService(IMasterDatabaseFactory database, IMasterUser user, ActivityRegistry registry, WorkflowRunner runner,
        IMasterUserCacheService userCache)
    {
        _database = database;
        _user = user;
        _registry = registry;
        _runner = runner;
        _userCache = userCache;
    }

    public async Task<WorkflowModelEdit> GetByIdAsync(long id)
    {
        var schema = await _database.QueryAsync<WorkflowSchema, WorkflowSchema?>(q => q.FirstOrDefaultAsync(s => s.Id == id && !s.IsDeleted), user: _user)
                     ?? throw new ItemNotFoundException($"Workflow {id} not found");
        return new WorkflowModelEdit
        {
            Id = schema.Id,
            Name = schema.Name,
            Description = schema.Description,
            AccessGroupId = schema.AccessGroupId,
            ActivitySequence = ActivitySequenceSerializer.Deserialize(schema.ActivitySequence),
            LastStatus = schema.LastStatus,
        };
    }

    public Task<WorkflowModelEdit> GetBaseInfoByIdAsync(long id) => GetByIdAsync(id);

    public Task<bool> CheckIfExistsAsync(long id) => _database.HasAnyAsync<WorkflowSchema>(s => s.Id == id && !s.IsDeleted, _user);

    /// <summary>
    /// The workflows the user sees, searched, filtered and sorted by their list columns (by name
    /// by default); the rows are built in memory, a workflow list being short.
    /// </summary>
    public async IAsyncEnumerable<WorkflowListItem> StreamAsync(WorkflowListFilter? filters, IEnumerable<ListSortingModel>? sorters)
    {
        foreach (var item in (await ListAsync(filters, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }

    public async Task<Dictionary<long, string>?> GetDependentSchedulersOfWorkflowAsync(long id)
    {
        var schedulers = await _database.QueryAsync<Scheduler, Dictionary<long, string>>(q => q
            .Where(s => s.WorkflowSchemaId == id)
            .Select(s => new { s.Id, s.ScheduleDefinition.Name })
            .ToDictionaryAsync(s => s.Id, s => s.Name));
        return schedulers.Count > 0 ? schedulers : null;
    }

    /// <exception cref="NotAuthorizedException">the user may not change the workflow</exception>
    /// <exception cref="WorkflowEditRunningException">the workflow runs</exception>
    public async Task DeleteByIdAsync(long id)
    {
        var current = await GetByIdAsync(id);
        await EnsureAccessAsync(current.AccessGroupId);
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

    /// <exception cref="NotAuthorizedException">the user may not create workflows in the access group</exception>
    /// <exception cref="WorkflowBuildingException">the activity sequence cannot be run</exception>
    public async Task<long?> CreateAsync(WorkflowModelNew model)
    {
        await EnsureAccessAsync(model.AccessGroupId);
        var schema = new WorkflowSchema
        {
            Name = model.Name,
            Description = model.Description,
            AccessGroupId = model.AccessGroupId,
            ActivitySequence = Checked(model.ActivitySequence),
            CreatedOn = DateTime.UtcNow,
        };
        await _database.RunInTransactionAsync(async db =>
        {
            db.Insert(schema);
            await db.CommitAsync();
        });
        return schema.Id;
    }

    public Task<long?> CreateEmptyAsync(WorkflowModelNew model)
    {
        var start = _registry.Find(typeof(StartActivity).FullName)!.Definition;
        var activity = new ActivityModel
        {
            Id = Guid.NewGuid(), Name = start.Name, UniqueName = start.UniqueName, Metadata = Workflows.Contracts.Models.Presentation.ActivityMetadata.DefaultActivityMetadata(start),
        };
        return CreateAsync(model with { ActivitySequence = new ActivitySequenceModel { Activities = [activity] } });
    }

    /// <summary>
    /// An update without an activity sequence keeps the stored one.
    /// </summary>
    /// <exception cref="NotAuthorizedException">the user may not change the workflow or move it to the access group</exception>
    /// <exception cref="WorkflowEditRunningException">the workflow runs</exception>
    /// <exception cref="WorkflowBuildingException">the activity sequence cannot be run</exception>
    public async Task<long?> UpdateAsync(WorkflowModelEdit model)
    {
        var current = await GetByIdAsync(model.Id);
        await EnsureAccessAsync(current.AccessGroupId);
        await EnsureAccessAsync(model.AccessGroupId);
        var sequence = model.ActivitySequence == null ? null : Checked(model.ActivitySequence);
        await _database.RunInTransactionAsync(async db =>
        {
            var schema = await db.FindAsync<WorkflowSchema>(s => s.Id == model.Id) ?? throw new ItemNotFoundException($"Workflow {model.Id} not found");
            if (schema.LastStatus == WorkflowStatuses.Executing)
            {
                throw new WorkflowEditRunningException($"Workflow {schema.Name} runs and cannot be changed.");
            }

            schema.Name = model.Name;
            schema.Description = model.Description;
            schema.AccessGroupId = model.AccessGroupId;
            schema.ActivitySequence = sequence ?? schema.ActivitySequence;
            schema.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync();
        });
        return model.Id;
    }

    public Task<List<ActivityDefinition>> ListActivityDefinitionsAsync() =>
        Task.FromResult(_registry.Activities.Select(a => a.Definition).ToList());

    public Task<List<IdTitlePair>> ListAllWorkflowsAsync(long? accessGroupId = null) =>
        _database.QueryAsync<WorkflowSchema, List<IdTitlePair>>(q => q
            .Where(s => !s.IsDeleted && (accessGroupId == null || s.AccessGroupId == accessGroupId))
            .OrderBy(s => s.Name)
            .Select(s => new IdTitlePair { Id = s.Id, Title = s.Name })
            .ToListAsync(), user: _user);

    public Task<ListItemsResult<WorkflowListItem>> ListAsync(WorkflowListFilter? filters, IEnumerable<ListSortingModel>? sorters, int skip = 0, int take = int.MaxValue) =>
        _database.QueryAsync<WorkflowSchema, ListItemsResult<WorkflowListItem>>(q => q
            .Where(s => !s.IsDeleted)
            .Select(s => new WorkflowListItem
            {
                Id = s.Id,
                Name = s.Name,
                Description = s.Description ?? string.Empty,
                LastInstanceId = s.LastInstanceId,
                LastStatus = s.LastStatus,
                LastStatusTime = s.LastEndTime ?? s.LastStartTime,
                AccessGroupName = s.AccessGroup != null ? s.AccessGroup.Name : string.Empty,
                CreatedOn = s.CreatedOn,
                ModifiedOn = s.ModifiedOn,
            })
            .SearchAll(filters)
            .Filter(filters, new Dictionary<string, string> { ["Name"] = "Id" })
            .Sort(sorters, nameof(WorkflowListItem.Name))
            .ToPageAsync(skip, take), user: _user);

    /// <summary>
    /// Starts a run of the workflow; the run goes on in the background and ends when
    /// <paramref name="cancellationToken"/> (the workflow's token of the user cache) is cancelled.
    /// The token is given back to the cache when the run ends or does not start.
    /// </summary>
    /// <exception cref="WorkflowStartingException">the workflow does not exist or cannot be run</exception>
    public async Task RunWorkflowAsync(long id, WorkflowStartTypes startType, List<ActivityParameter> parameters, CancellationToken cancellationToken)
    {
        var userCache = _userCache;
        try
        {
            await _runner.StartAsync(id, startType, parameters, _user, cancellationToken, () => userCache.RemoveWorkflowCancellationToken(id));
        }
        catch
        {
            userCache.RemoveWorkflowCancellationToken(id);
            throw;
        }
    }

    /// <exception cref="WorkflowStartingException">the workflow runs already, does not exist or cannot be run</exception>
    public async Task StartAsync(long id, bool scheduled, List<ActivityParameter> parameters)
    {
        var tokenSource = await _userCache.TryToAddWorkflowCancellationTokenAsync(id)
                          ?? throw new WorkflowStartingException($"Workflow {id} is already running.");
        await RunWorkflowAsync(id, scheduled ? WorkflowStartTypes.SchedulerStart : WorkflowStartTypes.Manual, parameters, tokenSource.Token);
    }

    /// <summary>
    /// Stops the workflow's run: cancels its token, which ends the running activities.
    /// </summary>
    public Task StopWorkflowAsync(long id, bool force)
    {
        _userCache.CancelWorkflow(id);
        return Task.CompletedTask;
    }

    private static string Checked(ActivitySequenceModel sequence)
    {
        WorkflowRunner.Check(sequence ?? new ActivitySequenceModel());
        return ActivitySequenceSerializer.Serialize(sequence);
    }

    private async Task EnsureAccessAsync(long? accessGroupId)
    {
        if (!await _user.CheckAccessGroupAsync(accessGroupId))
        {
            throw new NotAuthorizedException($"No access to access group {accessGroupId}");
        }
    }
}
