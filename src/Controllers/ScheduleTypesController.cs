/*
 * Serves the MVC pages and AJAX endpoints for managing schedule definitions, which run either in
 * Cron mode (a cron expression) or in Calendar mode (a list of dates). Create and Edit POSTs check
 * the mode-specific field first: a Cron definition must parse with Cronos, and a Calendar
 * definition needs non-empty CalendarData. They then persist through IScheduleTypeService, or
 * record the errors in ModelState and redisplay the form. A successful edit re-registers the job
 * of every scheduler that uses the type. Deleting takes two steps: the POST refuses while
 * dependent schedulers exist and redirects back to the GET page with a message and a JSON map of
 * those schedulers. Almost every action writes an audit record, both on success and on failure.
 */
using AutoMapper;
using Cronos;
using Master.Filters;
using Master.Models.ScheduleTypes.Request;
using Master.Models.ScheduleTypes.Response;
using Master.UserAuth.Permissions;
using Master.ViewModels.ScheduleTypes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.ScheduleTypes;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Master.Controllers;

/// <summary>
/// Every action needs an authenticated user, and exceptions that leave an action go through
/// CommonExceptionFilter. Actions without a PermissionAuthorize attribute rely on this check alone.
/// </summary>
[Authorize]
[TypeFilter(typeof(CommonExceptionFilter<ScheduleTypesController>))]
public class ScheduleTypesController : AbstractTabulatorController
{
    private readonly IStringLocalizer<ScheduleTypesController> _localizer;
    /// <summary>
    /// Used only by the Edit POST, to reload the jobs of the schedulers bound to a changed type.
    /// </summary>
    private readonly ISchedulerService _schedulerService;
    private readonly IScheduleTypeService _scheduleTypeService;
    private readonly IMapper _mapper;

    protected override Sections Section => Sections.ScheduleTypes;

    protected override string ControllerName => "ScheduleTypes";

    public ScheduleTypesController(IAuditService auditService, IStringLocalizer<ScheduleTypesController> localizer,
        ISchedulerService schedulerService, IScheduleTypeService scheduleTypeService, IAccessGroupsService groupsService,
        IMapper mapper, ISettingsService settingsService, IMasterUser user
        , IStringLocalizer<Shared.SharedResource> sharedLocalizer) : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, groupsService)
    {
        _localizer = localizer;
        _schedulerService = schedulerService;
        _scheduleTypeService = scheduleTypeService;
        _mapper = mapper;
    }

    [PermissionAuthorize(PermissionEnum.ListingScheduleTypes)]
    public async Task<IActionResult> Index()
    {
        await AddAuditRecord(LoggableAction.Read);

        // The page is built around an empty row set, and the List action serves the rows.
        var vm = PrepareVM(new List<ScheduleDefinitionListItem>().AsQueryable());
        return View(vm);
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.ListingScheduleTypes)]
    public async Task<ScheduleDefinitionListResponse> List(ScheduleDefinitionListRequest request)
    {
        // Paging comes straight from the request. The current UI culture name is passed so the
        // service can return text for the user's language.
        var filteredScheduleTypes = await _scheduleTypeService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take, CultureInfo.CurrentUICulture.Name);

        // request.Size is handed to the response alongside the total, presumably so it can work
        // out the page count.
        return new ScheduleDefinitionListResponse(filteredScheduleTypes.Items, filteredScheduleTypes.Total, request.Size);
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.ListingScheduleTypes)]
    public async Task<IActionResult> ExportToCsv(ScheduleDefinitionListRequest request)
    {
        await AddAuditRecord(LoggableAction.Read, null, "ScheduleTypes - export to CSV");

        var csvExportLimit = await GetEffectiveCsvExportLimitAsync();
        // The export ignores paging and starts at row 0. When no CSV limit is configured (null),
        // int.MaxValue is used, so every filtered row is fetched.
        var filteredScheduleTypes = await _scheduleTypeService.ListAsync(request.FiltersSet, request.Sorters, 0, csvExportLimit ?? int.MaxValue, CultureInfo.CurrentUICulture.Name);

        var memoryStream = new MemoryStream();
        // The limit is passed again so the shared CSV helper knows it. Dates use a fixed
        // dd.MM.yyyy HH:mm:ss pattern with the invariant culture, so the file looks the same for
        // every user, and a missing ModifiedOn gives an empty cell.
        PrepareCsvString(
            memoryStream,
            filteredScheduleTypes.Items,
            csvExportLimit,
            s => s.Name,
            s => s.ScheduleMode.ToString(),
            s => s.ExecutionTime,
            s => s.CreatedOn.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture),
            s => s.ModifiedOn.HasValue ? s.ModifiedOn.Value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : ""
            );
        // Writing left the stream positioned at its end, so it is rewound; otherwise the response
        // body would be empty.
        memoryStream.Position = 0;
        return File(memoryStream, "text/csv", "schedule-types.csv");
    }

    [PermissionAuthorize(PermissionEnum.CreateScheduleType)]
    public async Task<IActionResult> Create(long? id = null)
    {
        // With no id the form starts blank. With an id, an existing definition is copied in as a
        // template, and a missing one gives 404.
        var ScheduleDefinition = new ScheduleDefinitionViewModelCreate();
        if (id != null)
        {
            var scheduleType = await _scheduleTypeService.GetByIdAsync(id.Value);
            if (scheduleType == null)
                return NotFound();
            ScheduleDefinition = _mapper.Map<ScheduleDefinitionViewModelCreate>(scheduleType);
        }

        return View(ScheduleDefinition);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    [PermissionAuthorize(PermissionEnum.CreateScheduleType)]
    public async Task<IActionResult> Create(ScheduleDefinitionViewModelCreate scheduleTypeInput)
    {
        switch (scheduleTypeInput.ScheduleMode)
        {
            case ScheduleMode.Cron:
                try
                {
                    // Parse is used only for validation and its result is discarded. Any exception
                    // it throws marks the expression invalid.
                    CronExpression.Parse(scheduleTypeInput.CronExpression);
                }
                catch (Exception)
                {
                    // The error is added under the ScheduleType.CronExpression key, which decides
                    // where the view shows it.
                    ModelState.AddModelError("ScheduleType.CronExpression", _localizer["CronValidationErrorMessage"]);
                }
                break;
            case ScheduleMode.Calendar:
                if (string.IsNullOrEmpty(scheduleTypeInput.CalendarData))
                {
                    ModelState.AddModelError("ScheduleType.CalendarData", _localizer["EmptyCalendarDataErrorMessage"]);
                }
                break;
        }

        if (ModelState.IsValid)
        {
            var scheduleTypeModeCreate = _mapper.Map<ScheduleDefinitionModelCreate>(scheduleTypeInput);
            // Id is forced to 0 so the save always creates a new record, even when the form was
            // pre-filled from an existing definition.
            scheduleTypeModeCreate.Id = 0;

            await _scheduleTypeService.AddAsync(scheduleTypeModeCreate);

            await AddAuditRecord(LoggableAction.Create, scheduleTypeInput.Id, "ScheduleType was created successfully", scheduleTypeInput.Name);
            return RedirectToAction(nameof(Index));
        }

        // On failure the collected ModelState errors go into the audit record before the form is
        // shown again.
        await AddAuditRecord(LoggableAction.Create, null, CollectStateErrorMessages());

        return View(scheduleTypeInput);
    }

    /// <summary>
    /// Viewing needs only the listing permission. Users without ModifyScheduleType get the form
    /// with ViewBag.IsDisabled set, so it shows read-only.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.ListingScheduleTypes)]
    public async Task<IActionResult> Edit(long id)
    {
        try
        {
            var scheduleType = await _scheduleTypeService.GetByIdAsync(id);
            if (scheduleType == null)
                return NotFound();
            var scheduleTypeInput = _mapper.Map<ScheduleDefinitionViewModelEdit>(scheduleType);

            ViewBag.IsDisabled = await IsDisableEditViewModelAsync(null, permissionEnum: PermissionEnum.ModifyScheduleType);
            await AddAuditRecord(LoggableAction.Read, scheduleType.Id, $"Schedule type \"{scheduleType.Name}\" was read", scheduleType.Name);

            return View(scheduleTypeInput);
        }
        catch (ItemNotFoundException)
        {
            // A missing record is turned into 404 both here and by the null check above.
            return NotFound();
        }
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    [PermissionAuthorize(PermissionEnum.ModifyScheduleType)]
    public async Task<IActionResult> Edit(ScheduleDefinitionViewModelEdit scheduleTypeInput)
    {
        switch (scheduleTypeInput.ScheduleMode)
        {
            case ScheduleMode.Cron:
                try
                {
                    CronExpression.Parse(scheduleTypeInput.CronExpression);
                }
                catch (Exception)
                {
                    ModelState.AddModelError("ScheduleType.CronExpression", _localizer["CronValidationErrorMessage"]);
                }
                break;
            case ScheduleMode.Calendar:
                if (string.IsNullOrEmpty(scheduleTypeInput.CalendarData))
                {
                    ModelState.AddModelError("ScheduleType.CalendarData", _localizer["EmptyCalendarDataErrorMessage"]);
                }
                break;
        }

        // The stored definition is loaded before the validity check.
        var scheduleType = await _scheduleTypeService.GetByIdAsync(scheduleTypeInput.Id);

        if (ModelState.IsValid)
        {
            scheduleType.Name = scheduleTypeInput.Name;
            scheduleType.ScheduleMode = scheduleTypeInput.ScheduleMode;

            switch (scheduleTypeInput.ScheduleMode)
            {
                case ScheduleMode.Cron:
                    scheduleType.CronExpression = scheduleTypeInput.CronExpression;
                    break;
                case ScheduleMode.Calendar:
                    scheduleType.CalendarStartTimes = scheduleTypeInput.CalendarStartTimes;
                    scheduleType.CalendarData = scheduleTypeInput.CalendarData;
                    break;
            }

            // A concurrency conflict is audited first. If the record has since been deleted the
            // user gets 404; otherwise the exception is rethrown to the filter.
            // NotAuthorizedException is rethrown without an audit entry, and any other exception
            // is audited and then rethrown.
            try
            {
                await _scheduleTypeService.UpdateAsync(_mapper.Map<ScheduleDefinitionModelEdit>(scheduleTypeInput));
                await AddAuditRecord(LoggableAction.Modify, scheduleTypeInput.Id, "ScheduleType was edited successfully", scheduleTypeInput.Name);
            }
            catch (ConcurrentUpdateException ex)
            {
                await AddAuditRecord(LoggableAction.Modify, scheduleTypeInput.Id, ex.Message, "Schedule type: " + scheduleTypeInput.Name);

                var isExists = await _scheduleTypeService.CheckIfExistsAsync(scheduleTypeInput.Id);
                if (!isExists)
                    return NotFound();

                throw;
            }
            catch (NotAuthorizedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                await AddAuditRecord(LoggableAction.Modify, scheduleTypeInput.Id, ex.Message, "Schedule type: " + scheduleTypeInput.Name);
                throw;
            }

            // This runs only after a successful update. Each scheduler of this type, including
            // disabled ones, has its job removed and then added again, so it picks up the new
            // timing. Removing first means the re-add starts from no existing job.
            var schedulers = await _schedulerService.GetByTypeAsync(scheduleTypeInput.Id, withDisabled: true);
            foreach (var scheduler in schedulers)
            {
                await _schedulerService.RemoveJobAsync(scheduler.Id);
                await _schedulerService.AddOrUpdateJobAsync(scheduler);
            }

            return RedirectToAction(nameof(Index));
        }

        // ViewBag does not survive between requests, so the read-only flag is computed again
        // before the form is redisplayed.
        ViewBag.IsDisabled = await IsDisableEditViewModelAsync(null, permissionEnum: PermissionEnum.ModifyScheduleType);

        await AddAuditRecord(LoggableAction.Modify, scheduleTypeInput.Id, CollectStateErrorMessages(), scheduleTypeInput.Name);
        return View(scheduleTypeInput);
    }

    [PermissionAuthorize(PermissionEnum.DeleteScheduleType)]
    public async Task<IActionResult> Delete(long id, string message = null, string dependentSchedulersJson = null)
    {
        // The message and dependentSchedulersJson parameters are normally filled by the redirect
        // from DeleteConfirmed.
        var scheduleDefinition = await _scheduleTypeService.GetByIdAsync(id);
        if (scheduleDefinition == null) return NotFound();

        if (!string.IsNullOrEmpty(message))
        {
            ViewBag.ErrorMessage = message;
        }
        if (!string.IsNullOrEmpty(dependentSchedulersJson))
        {
            // The JSON is read back as a dictionary with integer keys and string values, and the
            // view uses it to list the schedulers that block deletion.
            ViewBag.DependentSchedulers = JsonSerializer.Deserialize<Dictionary<int, string>>(dependentSchedulersJson);
        }

        var model = _mapper.Map<ScheduleTypeViewModelDelete>(scheduleDefinition);

        await AddAuditRecord(LoggableAction.Read, id, $"Schedule type \"{scheduleDefinition.Id}\" was read", scheduleDefinition.Name);

        return View(model);
    }

    [HttpPost]
    [ActionName(nameof(Delete))]
    [ValidateAntiForgeryToken]
    [PermissionAuthorize(PermissionEnum.DeleteScheduleType)]
    public async Task<IActionResult> DeleteConfirmed(long id)
    {
        var scheduleDefinition = await _scheduleTypeService.GetByIdAsync(id);
        try
        {
            // Deletion is refused while any scheduler depends on this type. The dependants are
            // serialized into the redirect's route values, so they travel in the query string back
            // to the GET Delete page along with the localized message.
            if (scheduleDefinition.DependentSchedulers.Count > 0)
            {
                var dependentSchedulersJson = JsonSerializer.Serialize(scheduleDefinition.DependentSchedulers);

                return RedirectToAction(nameof(Delete), new
                {
                    id = scheduleDefinition.Id,
                    message = _localizer["DependentEntitiesPresentErrorMessage"],
                    dependentSchedulersJson
                });
            }
            await _scheduleTypeService.DeleteAsync(id);

            await AddAuditRecord(LoggableAction.Delete, scheduleDefinition.Id, "ScheduleType was deleted successfully", scheduleDefinition.Name);
            return RedirectToAction(nameof(Index));

        }
        catch (NotAuthorizedException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure is audited with the full exception text. The user is then sent
            // back to the confirmation page without a message.
            await AddAuditRecord(LoggableAction.Delete, scheduleDefinition.Id, ex.ToString(), scheduleDefinition.Name);

            return RedirectToAction(nameof(Delete), new { id });
        }
    }

    /// <summary>
    /// Turns a cron expression into readable text in the requested locale, using
    /// CronExpressionExecutor.
    /// </summary>
    [HttpGet]
    public string GetDescriptionOfCRON(string cron, string locale)
    {
        return CronExpressionExecutor.GetReadableDescriptionOfCRON(cron, locale);
    }

    [HttpPost]
    public Dictionary<string, string> GetDescriptionListOfCRON(Dictionary<string, string> cronExpressions, string locale)
    {
        // Keys are kept as given and each value is replaced by its description. An empty input
        // gives an empty result.
        var result = new Dictionary<string, string>();
        foreach (var expression in cronExpressions)
        {
            string description = CronExpressionExecutor.GetReadableDescriptionOfCRON(expression.Value, locale);
            result.Add(expression.Key, description);
        }
        return result;
    }

    [HttpPost]
    public async Task<List<string>> ReadCsvCalendarFile(IFormFile csvCalendarData)
    {
        string csvText;
        using (var memoryStream = new MemoryStream())
        {
            // The upload is copied whole into memory and decoded with Encoding.Default, the
            // platform's default text encoding, before WorkCalendarCsvReader parses it.
            await csvCalendarData.CopyToAsync(memoryStream);
            csvText = Encoding.Default.GetString(memoryStream.ToArray());
        }

        // Dates are returned as yyyy-MM-dd, the form CalendarData holds in every culture.
        var calendarStartDates = new WorkCalendarCsvReader().Read(csvText)
            .Select(p => p.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))
            .ToList();
        return calendarStartDates;
    }

    [HttpPost]
    public IActionResult ExportCalendarToCsv(string calendarData, string culture)
    {
        // A blank culture falls back to ru-RU. A name that is not a valid culture makes the
        // CultureInfo constructor throw.
        var customCultureInfo = new CultureInfo(string.IsNullOrEmpty(culture) ? "ru-RU" : culture);

        var calendarStartDates = new List<DateTime>();
        if (!string.IsNullOrEmpty(calendarData))
        {
            // CalendarData is a semicolon-separated list of dates, and each part is parsed with
            // DateTime.Parse in the current culture. For example, two dates joined by one
            // semicolon become a list of two DateTime values, while empty input leaves the list
            // empty.
            calendarStartDates = calendarData.Split(";").Select(DateTime.Parse).ToList();
        }

        // The writer formats the dates with the chosen culture and receives the localized
        // YearMonth text as well.
        var csvText = new WorkCalendarCsvWriter(customCultureInfo).Write(calendarStartDates, _localizer["YearMonth"]);

        // The CSV is returned as UTF-8 bytes with no download file name.
        return File(Encoding.UTF8.GetBytes(csvText), "text/csv");
    }

    [HttpGet]
    [PermissionAuthorize(PermissionEnum.ListingScheduleTypes)]
    public async Task<List<IdTitlePair>> GetCalendarSchedulers()
    {
        // Returns id/title pairs for the schedule types in Calendar mode only.
        var schedulers = await _scheduleTypeService.FindByModeAsync(ScheduleTypeMode.Calendar);

        return schedulers;
    }
}
