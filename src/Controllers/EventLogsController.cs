/*
 * Serves the event log screens. There is an index page whose table rows come from posting filter,
 * sort and paging settings to List, a details page that turns one log and its handler runs into a
 * view model, and a Retry action for failed events. Every action carries a permission attribute,
 * and audit records are written through the base class. The base class takes the localizers and
 * shared services from the constructor, while this class keeps the event-specific localizer and
 * the two event log services.
 */
using AutoMapper;
using Master.Models.EventHandling;
using Master.Models.EventHandling.Request;
using Master.Shared;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using Master.Filters;

namespace Master.Controllers;

/// <summary>
/// The shared exception filter, typed to this controller and created through dependency injection
/// by TypeFilter, is applied to every action here.
/// </summary>
[TypeFilter(typeof(CommonExceptionFilter<EventLogsController>))]
public class EventLogsController : AbstractTabulatorController
{
    private readonly IStringLocalizer<EventLogsController> _localizer;
    private readonly IEventLogService _eventLogService;
    private readonly IEventLogListService _eventLogListService;

    protected override Sections Section => Sections.Events;
    protected override string ControllerName => "EventLogs";

    /// <summary>
    /// A new list is built on each read, so display names come from the localizer at that moment.
    /// FullName values are the field names the filters refer to, and the Status entry offers every
    /// EventStatus member name as a choice.
    /// </summary>
    protected override List<FilterTypeDescription> FilterFields => new()
    {
        new FilterTypeDescription
        {
            DisplayName = _localizer["EventType"],
            FullName = "EventType",
            TypeName = "String"
        },
        new FilterTypeDescription
        {
            DisplayName = _localizer["Status"],
            FullName = "Status",
            TypeName = "Enum",
            EnumNames = Enum.GetNames(typeof(EventStatus))
        },
        new FilterTypeDescription
        {
            DisplayName = _localizer["CreatedOn"],
            FullName = "CreatedOn",
            TypeName = "datetime"
        }
    };

    public EventLogsController(
        IStringLocalizer<EventLogsController> localizer, 
        IStringLocalizer<SharedResource> sharedLocalizer, 
        IAuditService auditService, 
        ISettingsService settingsService, 
        IMasterUser user, 
        IMapper mapper, 
        IAccessGroupsService accessGroupsService, 
        IEventLogService eventLogService,
        IEventLogListService eventLogListService) 
        : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
    {
        _localizer = localizer;
        _eventLogService = eventLogService;
        _eventLogListService = eventLogListService;
    }

    [PermissionAuthorize(PermissionEnum.ViewEvents)]
    public async Task<IActionResult> Index()
    {
        await AddAuditRecord(LoggableAction.View);

        // No rows are passed to the view here, since an empty queryable is used; row data is
        // served separately by List.
        var vm = PrepareVM(new List<EVVIVIO.Master.Common.ViewModels.IndexViewModel>().AsQueryable());

        return View(vm);
    }

    [PermissionAuthorize(PermissionEnum.ViewEvents)]
    [HttpPost]
    public async Task<IActionResult> List(EventLogListRequest request)
    {
        await AddAuditRecord(LoggableAction.View);

        // Skip and Take are passed through unchanged, so Skip 40 with Take 20 asks for the third
        // page of 20. The response pairs that page of items with the total count, so the table can
        // show page numbers.
        var result = await _eventLogListService.ListAsync(
            request.FiltersSet, 
            request.Sorters, 
            request.Skip, 
            request.Take);

        return Ok(new { items = result.Items, total = result.Total });
    }

    [PermissionAuthorize(PermissionEnum.ViewEvents)]
    public async Task<IActionResult> Details(long id)
    {
        var eventLog = await _eventLogService.GetByIdAsync(id);

        // A missing log returns 404 before any audit record is written, so only views of existing
        // logs are audited.
        if (eventLog == null)
        {
            return NotFound();
        }

        await AddAuditRecord(LoggableAction.View, 
            changedObjectId: id,
            comment: "View event log details");

        // Missing type or subscription names become "Unknown", and EventData and Metadata are
        // pretty-printed by FormatJson. Execution time uses the hours component only, so 1.5
        // seconds shows as "00:00:01.500", a 25-hour span shows as "01:00:00.000", and a null time
        // stays null.
        var model = new EventLogDetailsViewModel
        {
            Id = eventLog.Id,
            EventTypeName = eventLog.CustomEventTypeName ?? "Unknown",
            Status = eventLog.Status.ToString(),
            StatusBadgeClass = GetStatusBadgeClass(eventLog.Status),
            CreatedOn = eventLog.CreatedOn,
            ProcessedDate = eventLog.ProcessedDate,
            EventDataFormatted = FormatJson(eventLog.EventData),
            MetadataFormatted = FormatJson(eventLog.Metadata),
            Error = eventLog.Error,
            RelatedEntityType = eventLog.RelatedEntityType,
            RelatedEntityId = eventLog.RelatedEntityId,
            HandlerLogs = eventLog.HandlerLogs.Select(h => new HandlerLogViewModel
            {
                SubscriptionName = h.EventSubscriptionName ?? "Unknown",
                Status = h.Status.ToString(),
                StatusBadgeClass = GetHandlerStatusBadgeClass(h.Status),
                StartedDate = h.StartedDate,
                CompletedDate = h.CompletedDate,
                ExecutionTime = h.ExecutionTime?.ToString(@"hh\:mm\:ss\.fff"),
                Result = h.Result,
                Error = h.Error,
                RetryCount = h.RetryCount
            }).ToList()
        };

        return View(model);
    }

    /// <summary>
    /// Retry runs the event's subscriptions again, so it needs the right to edit them.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.EditEventSubscriptions)]
    [HttpPost]
    public async Task<IActionResult> Retry(long id)
    {
        var eventLog = await _eventLogService.GetByIdAsync(id);
        if (eventLog == null)
        {
            return NotFound();
        }

        // Any status other than Failed returns 400 with a plain message, and RetryAsync is not
        // called.
        if (eventLog.Status != EventStatus.Failed)
        {
            return BadRequest("Only failed events can be retried");
        }

        await _eventLogService.RetryAsync(id);

        // The audit record is written only after RetryAsync returns, so a retry that throws leaves
        // no audit entry.
        await AddAuditRecord(LoggableAction.UpdateRecord,
            changedObjectId: id,
            comment: $"Event log #{id} retry initiated");

        return Ok(new { success = true, message = _localizer["EventRetryInitiated"] });
    }

    /// <summary>
    /// Parses the text with Newtonsoft.Json and serializes it again with indentation, so "{"a":1}"
    /// becomes a multi-line object. Null or empty input gives "{}". Any parse failure is caught and
    /// the original text is returned as is, so the page still shows the raw content.
    /// </summary>
    private string FormatJson(string? json)
    {
        if (string.IsNullOrEmpty(json))
            return "{}";

        try
        {
            var obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json);
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented);
        }
        catch
        {
            return json;
        }
    }

    /// <summary>
    /// Pending and any value not listed both map to "secondary".
    /// </summary>
    private string GetStatusBadgeClass(EventStatus status)
    {
        return status switch
        {
            EventStatus.Pending => "secondary",
            EventStatus.Processing => "info",
            EventStatus.Completed => "success",
            EventStatus.Failed => "danger",
            _ => "secondary"
        };
    }

    /// <summary>
    /// Follows the same scheme as GetStatusBadgeClass, with Timeout as the extra case mapped to
    /// "warning".
    /// </summary>
    private string GetHandlerStatusBadgeClass(EVVIVIO.Master.EventHandling.Abstractions.Enums.HandlerExecutionStatus status)
    {
        return status switch
        {
            EVVIVIO.Master.EventHandling.Abstractions.Enums.HandlerExecutionStatus.Pending => "secondary",
            EVVIVIO.Master.EventHandling.Abstractions.Enums.HandlerExecutionStatus.Running => "info",
            EVVIVIO.Master.EventHandling.Abstractions.Enums.HandlerExecutionStatus.Completed => "success",
            EVVIVIO.Master.EventHandling.Abstractions.Enums.HandlerExecutionStatus.Error => "danger",
            EVVIVIO.Master.EventHandling.Abstractions.Enums.HandlerExecutionStatus.Timeout => "warning",
            _ => "secondary"
        };
    }
}
