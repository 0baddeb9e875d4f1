/*
 * Serves work definitions for the API list, the UI list and its export, name lookups and edit
 * forms, and creates, updates and soft-deletes them. Both lists start from LoadRowsAsync, which
 * loads the non-deleted definitions with all their work items and derives each row's last status.
 * Search, filter, sort and page then run in memory over those rows. Updates and deletes first read
 * the definition's New work items, then abort them in the same transaction that saves the change.
 * Most reads pass the current user to the database factory.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkDefinitions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using EVVIVIO.Master.EventHandling.Services;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Work definitions the user may see (not deleted), their lists, and their changes. Changing or
/// deleting a work definition cancels its work items that wait in the queue.
/// </summary>
public class WorkDefinitionListService : IWorkDefinitionListService
{
    /// <summary>
    /// Maps UI sort keys to properties of the flat WorkDefinitionUiListItem, e.g. Project sorts by
    /// Project.Name; keys are matched case-insensitively.
    /// </summary>
    private static readonly Dictionary<string, string> UiColumns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Name"] = "Name", ["Description"] = "Description", ["Project"] = "Project.Name", ["Queue"] = "Queue.Name",
        ["Status"] = "Status", ["StatusTime"] = "StatusTime", ["Success"] = "Success",
        ["RelatedAgentGroupCount"] = "RelatedAgentGroupCount", ["AccessGroup"] = "AccessGroup.Name",
    };

    /// <summary>
    /// Sort keys for the API list item, whose status is a nested object, so Status sorts by
    /// Status.Status.
    /// </summary>
    private static readonly Dictionary<string, string> ApiColumns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Name"] = "Name", ["Project"] = "Project.Name", ["Status"] = "Status.Status", ["AccessGroup"] = "AccessGroup.Name",
    };

    /// <summary>
    /// API filter keys mapped to item paths; WorkQueue filters on the flat QueueId, and Status on
    /// the nested status value.
    /// </summary>
    private static readonly Dictionary<string, string> ApiFilterFields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["AccessGroup"] = "AccessGroup.Id", ["Project"] = "Project.Id", ["WorkQueue"] = "QueueId", ["Status"] = "Status.Status",
    };

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public WorkDefinitionListService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    /// <summary>
    /// Builds the API list from LoadRowsAsync rows with no queue restriction, optionally narrows it
    /// by agent, then searches, filters, sorts and pages in memory. When hasOverridenSorting is
    /// false, the caller's sorters are dropped and the list falls back to sorting by Name.
    /// </summary>
    public async Task<ListItemsResult<WorkDefinitionListItem>> ListAsync(WorkDefinitionListFilter? filters, ListSortingModel[] sorters, int skip, int take,
        bool hasOverridenSorting = true)
    {
        var rows = await LoadRowsAsync(filters, false);
        // Agent ids from the filter keep only definitions sharing an agent group with one of those
        // agents; with none given, every row stays.
        var agentIds = filters.Ids("Agents");
        if (agentIds.Count > 0)
        {
            var onAgents = await DefinitionIdsOfAgentsAsync(agentIds);
            rows = rows.Where(r => onAgents.Contains(r.Id)).ToList();
        }

        // A row whose project id is null gets project id 0 in the API item.
        var items = rows.Select(r => new WorkDefinitionListItem
        {
            Id = r.Id,
            Name = r.Name,
            Description = r.Description,
            QueueId = r.Queue.Id,
            Project = new WorkDefinitionListProjectItem { Id = r.Project.Id ?? 0, Name = r.Project.Name },
            Status = new WorkDefinitionListStatusItem { Status = r.Status, StatusTime = r.StatusTime },
            AccessGroup = r.AccessGroup,
        }).AsQueryable().SearchAll(filters).Filter(filters, ApiFilterFields);
        return await items.Sort(hasOverridenSorting ? sorters : null, ApiColumns, "Name").ToPageAsync(skip, take);
    }

    /// <summary>
    /// UI page over the same in-memory rows; showDefault keeps only definitions on the global queue
    /// or on no queue.
    /// </summary>
    public async Task<ListItemsResult<WorkDefinitionUiListItem>> UiListAsync(WorkDefinitionUiListFilter? filters, ListSortingModel[] sorters, int skip, int take,
        bool showDefault) =>
        await Query(await LoadRowsAsync(filters, showDefault), filters, sorters).ToPageAsync(skip, take);

    /// <summary>
    /// Export variant: all matching rows, searched, filtered and sorted like UiListAsync but not
    /// paged, and yielded one by one after the whole set is loaded.
    /// </summary>
    public async IAsyncEnumerable<WorkDefinitionUiListItem> StreamAsync(WorkDefinitionUiListFilter? filters, ListSortingModel[] sorters, bool showDefault)
    {
        foreach (var item in Query(await LoadRowsAsync(filters, showDefault), filters, sorters))
        {
            yield return item;
        }
    }

    /// <summary>
    /// Id and name of every non-deleted definition, or only of one access group when accessGroupId
    /// is given; the id breaks ties between equal names, so the order is stable.
    /// </summary>
    public Task<List<IdTitlePair>> ListAllWorkDefinitionsAsync(long? accessGroupId = null) =>
        _database.QueryAsync<WorkDefinition, List<IdTitlePair>>(q => q
            .Where(w => !w.IsDeleted && (accessGroupId == null || w.AccessGroupId == accessGroupId))
            .OrderBy(w => w.Name).ThenBy(w => w.Id)
            .Select(w => new IdTitlePair { Id = w.Id, Title = w.Name })
            .ToListAsync(), user: _user);

    /// <summary>
    /// Agents that could run the definition: every non-deleted agent in at least one of its agent
    /// groups. A definition that is not found, or one with no agent groups, gives an empty list.
    /// </summary>
    public async Task<List<IdTitlePair>> GetWorkDefinitionAgents(long id)
    {
        var definition = await GetDefinitionByIdAsync(id);
        if (definition == null)
        {
            return [];
        }

        var groupIds = definition.AgentGroupIds;
        return await _database.QueryAsync<Agent, List<IdTitlePair>>(q => q
            .Where(a => !a.IsDeleted && a.AgentGroups.Any(g => groupIds.Contains(g.Id)))
            .OrderBy(a => a.Name).ThenBy(a => a.Id)
            .Select(a => new IdTitlePair { Id = a.Id, Title = a.Name })
            .ToListAsync(), user: _user);
    }

    /// <summary>
    /// Throws ItemNotFoundException instead of returning null. With includeOperationTypes it loads
    /// project, queue, access group and the parameters with their RPA parameters; without it, only
    /// the access group.
    /// </summary>
    public async Task<WorkDefinition?> GetByIdAsync(long id, bool includeOperationTypes = true) =>
        await _database.QuerySingleAsync<WorkDefinition>(q => q.FirstOrDefaultAsync(w => w.Id == id && !w.IsDeleted),
            includeOperationTypes
                ? q => q.Include(w => w.Project).Include(w => w.WorkQueue).Include(w => w.AccessGroup)
                    .Include(w => w.WorkDefinitionParams).ThenInclude(p => p.RpaParameter)
                : q => q.Include(w => w.AccessGroup),
            _user) ?? throw new ItemNotFoundException($"Work definition {id} was not found.");

    /// <summary>
    /// Bare entity with no navigation properties included; null when no non-deleted definition with
    /// that id is found for the user.
    /// </summary>
    public Task<WorkDefinition?> GetDefinitionByIdAsync(long id) =>
        _database.QuerySingleAsync<WorkDefinition>(q => q.FirstOrDefaultAsync(w => w.Id == id && !w.IsDeleted), user: _user);

    /// <summary>
    /// Exact name match among non-deleted definitions, null when there is none; with several
    /// matches the first one found is returned.
    /// </summary>
    public Task<WorkDefinition?> GetByNameAsync(string name) =>
        _database.QuerySingleAsync<WorkDefinition>(q => q.FirstOrDefaultAsync(w => w.Name == name && !w.IsDeleted),
            q => q.Include(w => w.Project).Include(w => w.WorkQueue).Include(w => w.AccessGroup), _user);

    /// <exception cref="ItemNotFoundException">no such work definition for the user</exception>
    public async Task<WorkDefinitionModel> GetModelByIdAsync(long id)
    {
        // Parameters are ordered by name, then id, so the form shows them in a stable order.
        var definition = await GetByIdAsync(id) ?? throw new ItemNotFoundException($"Work definition {id} was not found.");
        return new WorkDefinitionModel
        {
            Id = definition.Id,
            Name = definition.Name,
            Description = definition.Description,
            ProjectId = definition.ProjectId,
            UsedProjectVersionId = definition.UsedProjectVersionId,
            WorkQueueId = definition.WorkQueueId,
            WorkQueueMaxUnhandledElements = definition.WorkQueueMaxUnhandledElements,
            WorkQueueStartTimeout = definition.WorkQueueStartTimeout,
            ExecutionTimeout = definition.ExecutionTimeout,
            IsRepeatable = definition.IsRepeatable,
            LoggingMode = definition.LoggingMode,
            CreateSession = definition.CreateSession,
            AccessGroupId = definition.AccessGroupId,
            AgentGroupIds = definition.AgentGroupIds.ToList(),
            WorkDefinitionParams = definition.WorkDefinitionParams.OrderBy(p => p.Name).ThenBy(p => p.Id).Select(p => new WorkParamModel
            {
                Id = p.Id,
                Name = p.Name,
                ParameterValue = p.ParameterValue,
                RpaParameterId = p.RpaParameterId,
                // The stored value of a parameter may be a secret: it is not handed out here.
                RpaParameter = p.RpaParameter == null
                    ? null
                    : new RpaParameterModel { Id = p.RpaParameter.Id, Key = p.RpaParameter.Key, Description = p.RpaParameter.Description, Type = p.RpaParameter.Type },
            }).ToList(),
        };
    }

    /// <summary>
    /// Matches only non-deleted definitions, so a soft-deleted id reports false.
    /// </summary>
    public Task<bool> CheckIfExistsAsync(long id) => _database.HasAnyAsync<WorkDefinition>(w => w.Id == id && !w.IsDeleted, _user);

    /// <summary>
    /// Apply fills every field before the transaction; the id is read only after the insert has
    /// been committed.
    /// </summary>
    public async Task<long?> CreateAsync(WorkDefinitionModel model)
    {
        var definition = new WorkDefinition();
        Apply(definition, model);
        await _database.RunInTransactionAsync(async unit =>
        {
            unit.Insert(definition);
            await unit.CommitAsync();
        });
        return definition.Id;
    }

    /// <exception cref="ItemNotFoundException">no such work definition for the user</exception>
    public async Task<WorkDefinitionUpdateResult> UpdateAsync(WorkDefinitionModel model)
    {
        // Checked before any work item is read, so an unknown id changes nothing.
        if (!await CheckIfExistsAsync(model.Id))
        {
            throw new ItemNotFoundException($"Work definition {model.Id} was not found.");
        }

        // Pending ids are read outside the transaction; CancelAsync rechecks each status, so an
        // item that left New in between is not aborted.
        var pending = await PendingWorkItemIdsAsync(model.Id);
        await _database.RunInTransactionAsync(async unit =>
        {
            var definition = await unit.FindAsync<WorkDefinition>(w => w.Id == model.Id, q => q.Include(w => w.WorkDefinitionParams))
                ?? throw new ItemNotFoundException($"Work definition {model.Id} was not found.");
            // Old parameters are deleted and the collection is cleared before Apply, because Apply
            // only adds parameters; without this, the old ones would stay beside the new ones.
            foreach (var parameter in definition.WorkDefinitionParams.ToList())
            {
                unit.Delete(parameter);
            }

            definition.WorkDefinitionParams.Clear();
            Apply(definition, model);
            await CancelAsync(unit, pending);
            await unit.CommitAsync();
        });
        // HasQueue tells the caller that queued items of this definition were aborted.
        return new WorkDefinitionUpdateResult { HasQueue = pending.Count > 0 };
    }

    /// <summary>
    /// Deletes (marks deleted) the work definition unless schedulers or event subscriptions use it.
    /// </summary>
    public async Task<WorkDefinitionDeleteResult> DeleteByIdAsync(long id)
    {
        // Schedulers and event subscriptions that use the definition are gathered first, keyed by
        // id with their names; if there are any, the delete stops and they are returned in the
        // result.
        var schedulers = await _database.QueryAsync<Scheduler, Dictionary<long, string>>(q => q
            .Where(s => s.WorkDefinitionId == id)
            .Select(s => new { s.Id, s.ScheduleDefinition.Name })
            .ToDictionaryAsync(s => s.Id, s => s.Name));
        var subscriptions = await _database.QueryAsync<EventSubscription, Dictionary<long, string>>(q => q
            .Where(EventSubscriptionService.UsesEntity(id, "WorkStateChangedMessage", EventHandlerTypes.WorkItem))
            .ToDictionaryAsync(s => s.Id, s => s.Name));
        var result = new WorkDefinitionDeleteResult { Schedulers = schedulers, EventSubscriptions = subscriptions, HasAnyDependencies = schedulers.Count > 0 || subscriptions.Count > 0 };
        if (result.HasAnyDependencies)
        {
            return result;
        }

        // With no dependencies, a missing or already deleted id throws; with dependencies, the
        // result was returned before this check.
        if (!await CheckIfExistsAsync(id))
        {
            throw new ItemNotFoundException($"Work definition {id} was not found.");
        }

        var pending = await PendingWorkItemIdsAsync(id);
        await _database.RunInTransactionAsync(async unit =>
        {
            var definition = await unit.FindAsync<WorkDefinition>(w => w.Id == id)
                ?? throw new ItemNotFoundException($"Work definition {id} was not found.");
            // Soft delete: the row stays, and the IsDeleted filters in every read of this class
            // hide it.
            definition.IsDeleted = true;
            unit.Update(definition);
            await CancelAsync(unit, pending);
            await unit.CommitAsync();
        });
        // HasQueue is set only on this path; a result with dependencies keeps its default.
        result.HasQueue = pending.Count > 0;
        return result;
    }

    /// <summary>
    /// In-memory search, filter and sort for the UI list; Queue and WorkQueue both filter on the
    /// queue id, and Work filters on the definition id.
    /// </summary>
    private static IQueryable<WorkDefinitionUiListItem> Query(List<WorkDefinitionUiListItem> rows, ListFilterBase? filters, ListSortingModel[] sorters) =>
        rows.AsQueryable().SearchAll(filters).Filter(filters, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Project"] = "Project.Id", ["Queue"] = "Queue.Id", ["AccessGroup"] = "AccessGroup.Id", ["Work"] = "Id", ["WorkQueue"] = "Queue.Id",
        }).Sort(sorters, UiColumns, "Name");

    /// <summary>
    /// The rows of the work definitions the user may see, of the access groups of the quick filter
    /// when it is set, and only those on the global queue (or on none) when <paramref name="defaultQueueOnly"/>.
    /// </summary>
    private async Task<List<WorkDefinitionUiListItem>> LoadRowsAsync(ListFilterBase? filters, bool defaultQueueOnly)
    {
        // Access groups of the quick filter; when any are set, definitions without an access group
        // drop out.
        var groupIds = filters.FastIds(FilterElements.AccessGroup);
        var definitions = await _database.QueryAsync<WorkDefinition, List<WorkDefinition>>(q => q
            .Where(w => !w.IsDeleted
                        && (groupIds.Count == 0 || (w.AccessGroupId != null && groupIds.Contains(w.AccessGroupId.Value)))
                        && (!defaultQueueOnly || w.WorkQueueId == null || w.WorkQueue!.Type == WorkQueueType.Global))
            .ToListAsync(),
            q => q.Include(w => w.Project).Include(w => w.WorkQueue).Include(w => w.AccessGroup), _user);
        var ids = definitions.Select(d => d.Id).ToList();
        // All work items of the loaded definitions are read in one query and grouped per
        // definition, so status and success count need no query per row.
        var items = await _database.QueryAsync<WorkItem, List<WorkItem>>(q => q.Where(i => ids.Contains(i.WorkDefinitionId)).ToListAsync());
        var byDefinition = items.ToLookup(i => i.WorkDefinitionId);
        return definitions.Select(d =>
        {
            // The last item is the one with the latest end time, falling back to start time, then
            // creation time, with ties going to the higher id. E.g. an item that ended at 10:00
            // loses to one that started at 10:05 and has not ended.
            var last = byDefinition[d.Id].OrderByDescending(i => i.ExecutionEndTime ?? i.ExecutionStartTime ?? i.CreationTime).ThenByDescending(i => i.Id).FirstOrDefault();
            return new WorkDefinitionUiListItem
            {
                Id = d.Id,
                Name = d.Name,
                Description = d.Description,
                Project = new IdNameItem(d.ProjectId, d.Project.Name),
                Queue = new IdNameItem(d.WorkQueueId, d.WorkQueue?.Name),
                Status = last?.WorkStatus,
                StatusTime = last == null ? null : last.ExecutionEndTime ?? last.ExecutionStartTime ?? last.CreationTime,
                Success = byDefinition[d.Id].Count(i => i.WorkStatus == WorkStatus.Ok),
                RelatedAgentGroupCount = d.AgentGroupIds.Count,
                AccessGroup = new IdNameItem(d.AccessGroupId, d.AccessGroup?.Name),
            };
        }).ToList();
    }

    /// <summary>
    /// The work definitions that can run on one of the agents (share an agent group with it).
    /// </summary>
    private async Task<HashSet<long>> DefinitionIdsOfAgentsAsync(List<long> agentIds)
    {
        // Group ids of the given agents, possibly repeated when agents share a group.
        var groupIds = await _database.QueryAsync<Agent, List<long>>(q => q
            .Where(a => agentIds.Contains(a.Id)).SelectMany(a => a.AgentGroups.Select(g => g.Id)).ToListAsync());
        // All non-deleted definitions are loaded and matched in memory against those groups.
        var definitions = await _database.QueryAsync<WorkDefinition>(q => q.Where(w => !w.IsDeleted).ToListAsync());
        return definitions.Where(d => d.AgentGroupIds.Any(groupIds.Contains)).Select(d => d.Id).ToHashSet();
    }

    /// <summary>
    /// Only New items count as pending; items in deploy or in work are left alone.
    /// </summary>
    private Task<List<long>> PendingWorkItemIdsAsync(long workDefinitionId) =>
        _database.QueryAsync<WorkItem, List<long>>(q => q
            .Where(i => i.WorkDefinitionId == workDefinitionId && i.WorkStatus == WorkStatus.New).Select(i => i.Id).ToListAsync());

    private static async Task CancelAsync(IMasterUnitOfWork unit, List<long> workItemIds)
    {
        foreach (var itemId in workItemIds)
        {
            var item = await unit.FindAsync<WorkItem>(i => i.Id == itemId);
            // Skips items that are gone or no longer New since their ids were read.
            if (item is { WorkStatus: WorkStatus.New })
            {
                item.WorkStatus = WorkStatus.Aborted;
                unit.Update(item);
            }
        }
    }

    private static void Apply(WorkDefinition definition, WorkDefinitionModel model)
    {
        definition.Name = model.Name;
        definition.Description = model.Description;
        definition.ProjectId = model.ProjectId;
        definition.UsedProjectVersionId = model.UsedProjectVersionId;
        // The V2 API sends 0 for no queue.
        definition.WorkQueueId = model.WorkQueueId is null or 0 ? null : model.WorkQueueId;
        definition.WorkQueueMaxUnhandledElements = model.WorkQueueMaxUnhandledElements;
        definition.WorkQueueStartTimeout = model.WorkQueueStartTimeout;
        definition.ExecutionTimeout = model.ExecutionTimeout;
        definition.IsRepeatable = model.IsRepeatable;
        definition.LoggingMode = model.LoggingMode;
        definition.CreateSession = model.CreateSession;
        definition.AccessGroupId = model.AccessGroupId;
        // The agent group ids are copied into a new list, so later changes to the model's list do
        // not reach the entity.
        definition.AgentGroupIds = model.AgentGroupIds.ToList();
        foreach (var parameter in model.WorkDefinitionParams)
        {
            definition.WorkDefinitionParams.Add(new WorkDefinitionParameter
            {
                Name = parameter.Name,
                ParameterValue = parameter.RpaParameterId.HasValue ? null : parameter.ParameterValue,
                RpaParameterId = parameter.RpaParameterId,
            });
        }
    }
}
