/*
 * Serves the work item log cleanup page: it shows the total log count, returns statistics for a
 * proposed cleanup as JSON, reports whether a deletion may start, and starts one. The page asks
 * GetDeleteLogsState for the LogDeletionValidator result. DeleteLogs runs the same validator again
 * before it writes an audit record. It then queues a Cleaner background process carrying the JSON
 * settings and runs the cleaner hosted service inside the request. When any of this throws,
 * DeleteLogs redirects to Index with a message token, and Index passes that token to the view
 * through ViewBag.
 */
using System.Text.Json;
using Master.Models.Validators;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Cleaner;

namespace Master.Controllers;

public class WorkItemLogCleanerController(
    IAuditService auditService, 
    IMasterUser masterUser,
    IWorkItemLogCleanerService workItemLogCleanerService,
    IBackgroundProcessService backgroundProcessService,
    ICleanerHostedService cleanerHostedService,
    ILogger<WorkItemLogCleanerController> logger
) : Controller
{
    private readonly IAuditService _auditService = auditService;
    private readonly IMasterUser _masterUser = masterUser;
    private readonly IWorkItemLogCleanerService _workItemLogCleanerService = workItemLogCleanerService;
    private readonly IBackgroundProcessService _backgroundProcessService = backgroundProcessService;
    private readonly ICleanerHostedService _cleanerHostedService = cleanerHostedService;
    private readonly ILogger<WorkItemLogCleanerController> _logger = logger;

    [PermissionAuthorize(PermissionEnum.WorkItemLogs)]
    public async Task<IActionResult> Index(string? messageToken = null)
    {
        await _auditService.AddAuditRecord(
            _masterUser.Login,
            LoggableAction.Read,
            EVVIVIO.Master.Common.Enums.Sections.Cleaner);

        // Called with default-constructed settings, and only LogsCount of the result is used, as
        // the page's total.
        var initialLogsStatistic = await _workItemLogCleanerService.GetLogsStatisticAsync(
                new CleanerSettings()
            );
        // The form starts with nothing chosen for deletion: zero logs and no cut-off date.
        var vm = new TaskHistoryLogsViewModel 
        {
            TotalLogsCount = initialLogsStatistic.LogsCount,
            LogsCountForDeletion = 0,
            DateTo = null
        };

        // Holds the token from a failed DeleteLogs redirect, such as LogsDeletionFailed, and is
        // null on a normal visit.
        ViewBag.ErrorMessage = messageToken; 

        return View(vm);
    }

    [PermissionAuthorize(PermissionEnum.WorkItemLogs)]
    [HttpGet]
    public async Task<JsonResult> CalculateOldLogs([FromQuery] int logsCount, DateTime? dateTo)
    {
        // logsCount binds from the query string, and dateTo binds by name and stays null when it
        // is absent.
        var settings = new CleanerSettings {
            LogsCount = logsCount,
            DateTo = dateTo
        };
        var logsStatistic = await _workItemLogCleanerService.GetLogsStatisticAsync(settings);
        // The statistic record is copied with a LastLogTime one millisecond later, so 10:00:00.000
        // is returned as 10:00:00.001; a null time is returned unchanged.
        if (logsStatistic.LastLogTime is not null) {
            logsStatistic = logsStatistic with {
            LastLogTime = logsStatistic.LastLogTime.Value.AddMilliseconds(1)
            };
        }
        return new JsonResult(logsStatistic);
    }

    [PermissionAuthorize(PermissionEnum.WorkItemLogs)]
    [HttpGet]
    public async Task<JsonResult> GetDeleteLogsState()
    {
        // A new validator is built on each call, and its bool goes back as JSON.
        var validator = new LogDeletionValidator(_backgroundProcessService);
        var isValid = await validator.IsValidAsync();
        return new JsonResult(isValid);
    }

    [PermissionAuthorize(PermissionEnum.WorkItemLogsEdit)]
    [HttpPost]
    public async Task<IActionResult> DeleteLogs(TaskHistoryLogsViewModel model)
    {
        try
        {
            // The check runs again on post, so no Cleaner process is queued when the validator
            // returns false. That case falls through to the plain Index redirect with no message.
            var isValid = await new LogDeletionValidator(_backgroundProcessService).IsValidAsync();
            if (isValid) 
            {
                await _auditService.AddAuditRecord(
                    _masterUser.Login,
                    LoggableAction.Edit,
                    EVVIVIO.Master.Common.Enums.Sections.Cleaner,
                    action: "Deletion of logs started"
                );
                var settings = new CleanerSettings {
                    LogsCount = model.LogsCountForDeletion,
                    DateTo = model.DateTo
                };
                // Queues a Cleaner process in state New with the serialized settings, then awaits
                // the hosted service's ExecuteAsync in this request. CancellationToken.None means
                // the run is given no token that could cancel it.
                await _backgroundProcessService.AddProcessAsync(
                    action: BackgroundAction.Cleaner,
                    parameters: JsonSerializer.Serialize(settings),
                    login: _masterUser.Login,
                    BackgroundProcessState.New
                );
                await _cleanerHostedService.ExecuteAsync(CancellationToken.None);
            }
        }
        catch (Exception ex)
        {
            // Every exception from validation, auditing, queueing or the run ends here: it is
            // logged, audited as a failed attempt, and the user is redirected with the
            // LogsDeletionFailed token.
            _logger.LogInformation(ex, "Fail delete work item logs");
            await _auditService.AddAuditRecord(
                _masterUser.Login,
                LoggableAction.ManualStopWorkItem,
                EVVIVIO.Master.Common.Enums.Sections.Cleaner,
                action: "Attempt to delete logs failed"
            );

            return RedirectToAction("Index", new {
                messageToken = "LogsDeletionFailed"
            });
        }

        return RedirectToAction("Index");
    }
}
