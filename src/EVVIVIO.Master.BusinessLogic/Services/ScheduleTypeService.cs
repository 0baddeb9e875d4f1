/*
 * Lists, reads, creates, updates and deletes schedule definitions. AddAsync and UpdateAsync both
 * run Validate before Apply, because Apply assumes the calendar text is present and does not check
 * it again. Apply then stores a normalised form and clears the fields the chosen mode does not
 * use. Reads project into list items or into models through ToModel, and deletion is refused while
 * a scheduler still points at the definition.
 */
using System.Globalization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.ScheduleTypes;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Extensions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Master.Common;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Schedule definitions: a cron (five fields, as Cronos reads it) or a calendar (dates joined by
/// ';', as a work calendar CSV gives them, and start times joined by ','). A definition in use by
/// a scheduler is not deleted.
/// </summary>
public class ScheduleTypeService : IScheduleTypeService
{
    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IDateTimeProvider _dateTimeProvider;

    public ScheduleTypeService(IMasterDatabaseFactory databaseFactory, IDateTimeProvider dateTimeProvider)
    {
        _databaseFactory = databaseFactory;
        _dateTimeProvider = dateTimeProvider;
    }

    /// <remarks>The execution time is the cron or the start times as stored, whatever the culture.</remarks>
    public Task<ListItemsResult<ScheduleDefinitionListItem>> ListAsync(ScheduleDefinitionListFilter? filters, ListSortingModel[] sorters, int skip, int take, string culture) =>
        _databaseFactory.QueryAsync<ScheduleDefinition, ListItemsResult<ScheduleDefinitionListItem>>(q => q
            .Select(d => new ScheduleDefinitionListItem
            {
                Id = d.Id,
                Name = d.Name,
                ScheduleMode = d.ScheduleMode,
                ExecutionTime = d.ScheduleMode == ScheduleMode.Calendar ? d.CalendarStartTimes : d.CronExpression,
                CreatedOn = d.CreatedOn,
                ModifiedOn = d.ModifiedOn,
            })
            .Search(filters?.SearchTerm, d => d.Name, d => d.ExecutionTime)
            .Filter(filters)
            .Sort(sorters, nameof(ScheduleDefinitionListItem.Name))
            .ToPageAsync(skip, take));

    public async Task<ScheduleDefinitionModelEdit> GetByIdAsync(long id)
    {
        // The schedulers and their work definitions are loaded with it to name the dependents.
        var definition = await _databaseFactory.GetByIdAsync<ScheduleDefinition>(id, q => q.Include(d => d.Schedulers).ThenInclude(s => s.WorkDefinition))
                         ?? throw new ItemNotFoundException($"Schedule definition {id} not found");
        var model = ToModel<ScheduleDefinitionModelEdit>(definition);
        // Keyed by scheduler id; a scheduler without a work definition is shown as "Scheduler"
        // followed by its id.
        model.DependentSchedulers = definition.Schedulers.ToDictionary(s => s.Id, s => s.WorkDefinition?.Name ?? $"Scheduler {s.Id}");
        return model;
    }

    public async Task<ScheduleDefinitionModel?> FindByNameAsync(string name)
    {
        // Ordering by id means that when several definitions share the name, the one with the
        // lowest id is returned.
        var definition = await _databaseFactory.QuerySingleAsync<ScheduleDefinition>(q => q.Where(d => d.Name == name).OrderBy(d => d.Id).FirstOrDefaultAsync());
        return definition == null ? null : ToModel<ScheduleDefinitionModel>(definition);
    }

    /// <summary>
    /// ScheduleTypeMode.All returns every definition, and any other mode returns only calendar
    /// definitions, all sorted by name.
    /// </summary>
    public Task<List<IdTitlePair>> FindByModeAsync(ScheduleTypeMode mode) =>
        _databaseFactory.QueryAsync<ScheduleDefinition, List<IdTitlePair>>(q => q
            .Where(d => mode == ScheduleTypeMode.All || d.ScheduleMode == ScheduleMode.Calendar)
            .OrderBy(d => d.Name)
            .Select(d => new IdTitlePair { Id = d.Id, Title = d.Name })
            .ToListAsync());

    public Task<bool> CheckIfExistsAsync(long id) => _databaseFactory.HasAnyAsync<ScheduleDefinition>(d => d.Id == id);

    public async Task<long> AddAsync(ScheduleDefinitionModelCreate model)
    {
        // Runs before anything is built, so invalid input never reaches the database.
        Validate(model.ScheduleMode, model.CronExpression, model.CalendarData, model.CalendarStartTimes);
        // CreatedOn comes from the date provider; ModifiedOn is left unset on creation.
        var definition = new ScheduleDefinition { CreatedOn = _dateTimeProvider.Now };
        Apply(definition, model.Name, model.ScheduleMode, model.CronExpression, model.CalendarData, model.CalendarStartTimes);
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Insert(definition);
            await db.CommitAsync();
        });
        // Read after the commit, when the inserted definition carries its stored id.
        return definition.Id;
    }

    public async Task UpdateAsync(ScheduleDefinitionModelEdit model)
    {
        // Validation runs before the transaction opens.
        Validate(model.ScheduleMode, model.CronExpression, model.CalendarData, model.CalendarStartTimes);
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            var definition = await db.FindAsync<ScheduleDefinition>(d => d.Id == model.Id)
                             ?? throw new ItemNotFoundException($"Schedule definition {model.Id} not found");
            Apply(definition, model.Name, model.ScheduleMode, model.CronExpression, model.CalendarData, model.CalendarStartTimes);
            // CreatedOn is left as stored; only ModifiedOn changes.
            definition.ModifiedOn = _dateTimeProvider.Now;
            await db.CommitAsync();
        });
    }

    public async Task DeleteAsync(long id)
    {
        // Checked before the transaction, so a definition still in use throws
        // InvalidOperationException rather than the not-found error below.
        if (await _databaseFactory.HasAnyAsync<Scheduler>(s => s.ScheduleDefinitionId == id))
        {
            throw new InvalidOperationException($"Schedule definition {id} is used by schedulers.");
        }

        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            var definition = await db.FindAsync<ScheduleDefinition>(d => d.Id == id)
                             ?? throw new ItemNotFoundException($"Schedule definition {id} not found");
            db.Delete(definition);
            await db.CommitAsync();
        });
    }

    private static void Validate(ScheduleMode mode, string? cron, string? calendarData, string? startTimes)
    {
        // Calendar mode checks dates and times; every other mode is treated as cron.
        if (mode == ScheduleMode.Calendar)
        {
            // Both lists are split with empty entries dropped and each entry trimmed, so a
            // trailing separator is harmless, and at least one date and one time are required. For
            // "08:00, 13:30" the times are two entries, each parsed as a TimeSpan with the
            // invariant culture.
            var dates = (calendarData ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var times = (startTimes ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (dates.Length == 0 || times.Length == 0
                || !dates.All(d => DateTime.TryParse(d, CultureInfo.InvariantCulture, out _))
                || !times.All(t => TimeSpan.TryParse(t, CultureInfo.InvariantCulture, out _)))
            {
                throw new ArgumentException("A calendar schedule needs its dates (joined by ';') and start times (joined by ',').");
            }
        }
        else
        {
            // Throws a CronFormatException for a bad cron.
            Cronos.CronExpression.Parse(cron?.NormalizeCronExpression());
        }
    }

    private static void Apply(ScheduleDefinition definition, string name, ScheduleMode mode, string? cron, string? calendarData, string? startTimes)
    {
        definition.Name = name;
        definition.ScheduleMode = mode;
        var calendar = mode == ScheduleMode.Calendar;
        // Cron is stored normalised and only outside calendar mode, so a definition switched to
        // another mode loses the data of the mode it had.
        definition.CronExpression = calendar ? null : cron?.NormalizeCronExpression();
        // The null-forgiving operators rely on Validate having rejected missing calendar text.
        // Re-joining drops empty entries and spaces, so " 08:00 , ,13:30 " is stored as
        // "08:00,13:30".
        definition.CalendarData = calendar ? string.Join(';', calendarData!.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) : null;
        // Outside calendar mode the start times become an empty string, while the calendar data
        // becomes null.
        definition.CalendarStartTimes = calendar ? string.Join(',', startTimes!.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) : string.Empty;
    }

    /// <summary>
    /// Copies the shared fields into any model type derived from ScheduleDefinitionModel; callers
    /// add type-specific fields such as DependentSchedulers.
    /// </summary>
    private static T ToModel<T>(ScheduleDefinition d) where T : ScheduleDefinitionModel, new() => new()
    {
        Id = d.Id,
        Name = d.Name,
        ScheduleMode = d.ScheduleMode,
        CronExpression = d.CronExpression,
        CalendarData = d.CalendarData,
        CalendarStartTimes = d.CalendarStartTimes,
    };
}
