/*
 * Lists, reads, creates, changes and deletes scheduler rows as seen by the current user, and keeps
 * each scheduler's job in the scheduler service in step with its row. Every write first checks
 * that the row exists through GetByIdAsync, then commits in its own transaction, and only then
 * calls SyncJobAsync. SyncJobAsync reloads the committed row and adds, updates or removes the job
 * according to IsActive. The list reads the next execution time from the scheduler service row by
 * row, so sorting by it is done in memory.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.ScheduleTypes;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Schedulers;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using Master.Common;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Schedulers the user's access groups allow. A change also adds, updates or removes the scheduler's
/// Quartz job through the scheduler service, so a scheduler changed through the API runs at once.
/// </summary>
public class SchedulerListService : ISchedulerListService
{
    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IMasterUser _user;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly ISchedulerService _schedulerService;

    public SchedulerListService(IMasterDatabaseFactory databaseFactory, IMasterUser user, IDateTimeProvider dateTimeProvider, ISchedulerService schedulerService)
    {
        _databaseFactory = databaseFactory;
        _user = user;
        _dateTimeProvider = dateTimeProvider;
        _schedulerService = schedulerService;
    }

    /// <remarks>The next execution time is read from the scheduler's Quartz trigger for the rows of the
    /// page; sorted by it, every filtered row is read and the page is cut in memory. The access group
    /// comes as the filter's AccessGroup or as "AccessGroup" custom filters (ids).</remarks>
    public async Task<ListItemsResult<SchedulerListItem>> ListAsync(SchedulerListFilter? filters, ListSortingModel[]? sorters = null, int skip = 0, int take = int.MaxValue)
    {
        // Ids of the "AccessGroup" custom filters; an empty list puts no limit on the access
        // group, as the second Where shows.
        var accessGroups = filters.Ids("AccessGroup");
        // True when any sorter names NextExecutionTime, compared without regard to case; that
        // value is not a database column, so the database cannot sort by it.
        var byNextExecution = sorters?.Any(s => string.Equals(s.Field, nameof(SchedulerListItem.NextExecutionTime), StringComparison.OrdinalIgnoreCase)) == true;
        // Maps list columns to the name paths of related rows, so sorting by WorkDefinition sorts
        // by its name and not by its id.
        var sortFields = new Dictionary<string, string>
        {
            ["WorkDefinition"] = "WorkDefinition.Name",
            ["ScheduleDefinition"] = "ScheduleDefinition.Name",
            ["AccessGroup"] = "AccessGroup.Name",
        };
        // When sorting by next execution, the database sorts by Id only and returns every filtered
        // row (skip 0, take int.MaxValue). For skip 20, take 10 and 500 matching rows, all 500 are
        // read, each gets its next time, and rows 21 to 30 are cut in memory at the end.
        // WorkflowDefinition gets only the schema id here; its name is filled in below.
        var list = await _databaseFactory.QueryAsync<Scheduler, ListItemsResult<SchedulerListItem>>(q => q
            .Where(s => filters == null || filters.AccessGroup == null || s.AccessGroupId == filters.AccessGroup)
            .Where(s => accessGroups.Count == 0 || (s.AccessGroupId != null && accessGroups.Contains(s.AccessGroupId.Value)))
            // On the schedulers themselves: the database does not filter the rows made of them.
            .Search(filters?.SearchTerm, s => s.WorkDefinition!.Name, s => s.ScheduleDefinition.Name)
            .Filter(filters, new Dictionary<string, string>
            {
                ["WorkDefinition"] = "WorkDefinitionId",
                ["ScheduleDefinition"] = "ScheduleDefinitionId",
                ["WorkflowSchema"] = "WorkflowSchemaId",
            })
            .Select(s => new SchedulerListItem
            {
                Id = s.Id,
                WorkDefinition = s.WorkDefinition == null ? null : new IdNameItem(s.WorkDefinition.Id, s.WorkDefinition.Name),
                WorkflowDefinition = s.WorkflowSchemaId == null ? null : new IdNameItem(s.WorkflowSchemaId, null),
                ScheduleDefinition = new SchedulerListScheduleDefinitionItem(s.ScheduleDefinition.Id, s.ScheduleDefinition.Name, s.ScheduleDefinition.ScheduleMode),
                JobId = s.JobId,
                IsActive = s.IsActive,
                AuthorTimeZoneOffset = s.AuthorTimeZoneOffset.ToString(),
                AccessGroup = s.AccessGroup == null ? null : new IdNameItem(s.AccessGroup.Id, s.AccessGroup.Name),
                CreatedOn = s.CreatedOn,
                ModifiedOn = s.ModifiedOn,
            })
            .Sort(byNextExecution ? null : sorters, nameof(SchedulerListItem.Id), true, sortFields)
            .ToPageAsync(byNextExecution ? 0 : skip, byNextExecution ? int.MaxValue : take), user: _user);

        // The workflow schemas are not linked to the scheduler entity: their names are read by id.
        var workflowIds = list.Items.Where(i => i.WorkflowDefinition != null).Select(i => i.WorkflowDefinition!.Id!.Value).ToList();
        // The query is skipped when no row has a workflow schema; otherwise it returns one
        // id-to-name entry per schema found.
        var workflowNames = workflowIds.Count == 0 ? [] : await _databaseFactory.QueryAsync<WorkflowSchema, Dictionary<long, string>>(
            q => q.Where(w => workflowIds.Contains(w.Id)).ToDictionaryAsync(w => w.Id, w => w.Name), user: _user);
        foreach (var item in list.Items)
        {
            // One call to the scheduler service per row, so with the next-execution sort this runs
            // for every filtered row, not just one page.
            item.NextExecutionTime = await _schedulerService.GetNextExecutionTimeAsync(item.Id);
            if (item.WorkflowDefinition != null)
            {
                // A schema id with no row found keeps its id and gets a null name.
                item.WorkflowDefinition = new IdNameItem(item.WorkflowDefinition.Id, workflowNames.GetValueOrDefault(item.WorkflowDefinition.Id!.Value));
            }
        }

        // The in-memory sort uses the same sorters, default field and name paths as the database
        // sort, so both orders agree; the unsorted result is returned as it came from the
        // database.
        return byNextExecution
            ? await list.Items.AsQueryable().Sort(sorters, nameof(SchedulerListItem.Id), true, sortFields).ToPageAsync(skip, take)
            : list;
    }

    public async Task<SchedulerModelEdit> GetByIdAsync(long id)
    {
        // The user is passed to the query, and a missing row throws ItemNotFoundException; every
        // change and delete below calls this first as its existence check.
        var scheduler = await _databaseFactory.GetByIdAsync<Scheduler>(id, q => q.Include(s => s.ScheduleDefinition), _user)
                        ?? throw new ItemNotFoundException($"Scheduler {id} not found");
        // Copied field by field into the edit model, so callers get the cron and calendar data
        // without the entity.
        var d = scheduler.ScheduleDefinition;
        return new SchedulerModelEdit
        {
            Id = scheduler.Id,
            ScheduleDefinitionId = scheduler.ScheduleDefinitionId,
            ScheduleType = new ScheduleDefinitionModel
            {
                Id = d.Id, Name = d.Name, ScheduleMode = d.ScheduleMode, CronExpression = d.CronExpression,
                CalendarData = d.CalendarData, CalendarStartTimes = d.CalendarStartTimes,
            },
            AuthorTimeZoneOffset = scheduler.AuthorTimeZoneOffset,
            WorkDefinitionId = scheduler.WorkDefinitionId,
            WorkflowSchemaId = scheduler.WorkflowSchemaId,
            IsActive = scheduler.IsActive,
            AccessGroupId = scheduler.AccessGroupId,
        };
    }

    public async Task<long> CreateAsync(SchedulerModelCreate model)
    {
        // Runs before anything is written, so a refused access group leaves no row and no job.
        await CheckAccessGroupAsync(model.AccessGroupId);
        // A scheduler keeps either a work definition or a workflow schema: when both are given,
        // the work definition wins and the schema id is dropped.
        var scheduler = new Scheduler
        {
            ScheduleDefinitionId = model.ScheduleDefinitionId,
            WorkDefinitionId = model.WorkDefinitionId,
            WorkflowSchemaId = model.WorkDefinitionId == null ? model.WorkflowSchemaId : null,
            AuthorTimeZoneOffset = model.AuthorTimeZoneOffset,
            IsActive = model.IsActive,
            AccessGroupId = model.AccessGroupId,
            CreatedOn = _dateTimeProvider.Now,
        };
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Insert(scheduler);
            await db.CommitAsync();
        });
        // Runs after the commit, so it reads the id the insert produced and the stored row.
        await SyncJobAsync(scheduler.Id);
        return scheduler.Id;
    }

    public async Task UpdateAsync(SchedulerModelEdit model)
    {
        // Checks the access group the model asks for; ChangeAsync separately checks that the
        // current row can be read.
        await CheckAccessGroupAsync(model.AccessGroupId);
        await ChangeAsync(model.Id, s =>
        {
            s.ScheduleDefinitionId = model.ScheduleDefinitionId;
            s.WorkDefinitionId = model.WorkDefinitionId;
            // Same rule as on create: a work definition clears the workflow schema.
            s.WorkflowSchemaId = model.WorkDefinitionId == null ? model.WorkflowSchemaId : null;
            s.AuthorTimeZoneOffset = model.AuthorTimeZoneOffset;
            s.IsActive = model.IsActive;
            s.AccessGroupId = model.AccessGroupId;
        });
        await SyncJobAsync(model.Id);
    }

    public async Task<SchedulerModelEdit> UpdateSchedulerStatusAsync(long id, bool isActive)
    {
        // No access group check: only IsActive changes. The reloaded model is returned so the
        // caller sees the state the job was synced to.
        await ChangeAsync(id, s => s.IsActive = isActive);
        return await SyncJobAsync(id);
    }

    /// <summary>
    /// An active scheduler has its job added or updated, an inactive one has it removed.
    /// </summary>
    private async Task<SchedulerModelEdit> SyncJobAsync(long id)
    {
        // Reloads from the database so the job is built from the committed row and its schedule
        // definition, not from the caller's model.
        var scheduler = await GetByIdAsync(id);
        // Turning IsActive off removes the job; turning it on adds it or replaces it.
        if (scheduler.IsActive)
        {
            await _schedulerService.AddOrUpdateJobAsync(scheduler);
        }
        else
        {
            await _schedulerService.RemoveJobAsync(id);
        }

        return scheduler;
    }

    public async Task DeleteAsync(long id)
    {
        // Throws before the transaction when the row cannot be read, so nothing is deleted and no
        // job is touched.
        await GetByIdAsync(id);
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Delete((await db.FindAsync<Scheduler>(s => s.Id == id))!);
            await db.CommitAsync();
        });
        // The job is removed only after the row deletion is committed.
        await _schedulerService.RemoveJobAsync(id);
    }

    private async Task ChangeAsync(long id, Action<Scheduler> change)
    {
        // Existence check through GetByIdAsync; the transaction below then loads a tracked copy of
        // the same row to change.
        await GetByIdAsync(id);
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            var scheduler = (await db.FindAsync<Scheduler>(s => s.Id == id))!;
            change(scheduler);
            // ModifiedOn is stamped on every change, including a status toggle.
            scheduler.ModifiedOn = _dateTimeProvider.Now;
            await db.CommitAsync();
        });
    }

    private async Task CheckAccessGroupAsync(long? accessGroupId)
    {
        // A null access group id is passed on as well; the user's check decides whether it is
        // allowed.
        if (!await _user.CheckAccessGroupAsync(accessGroupId))
        {
            throw new Common.Exceptions.NotAuthorizedException($"The user may not use access group {accessGroupId}.");
        }
    }
}
