/*
 * Lists work item logs for a tabulator grid page and exports them as CSV. Index renders the page
 * with an empty view model. The grid then posts to List for each page of rows, and ExportToCsv
 * streams every matching row straight into the response. List and ExportToCsv both take the work
 * item id from the request parameters and write it onto the filter set, which replaces any
 * WorkItemId in the posted filters.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Extensions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using Master.Services.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Master.Models.Tasks.Request;
using Master.Models.Tasks.Response;
using Master.UserAuth.Permissions;
using Master.Services.Presentation;
using Master.Shared;

namespace Master.Controllers;

[Authorize]
public class WorkItemLogsController : AbstractTabulatorController, IPresentationController
{
    private readonly IWorkItemLogCleanerService _workItemLogCleanerService;
    private readonly IWorkItemLogListService _workItemLogListService;
    
    protected override Sections Section => Sections.WorkItemLogs;

    public WorkItemLogsController(
        IAuditService auditService,
        IWorkItemLogCleanerService workItemLogCleanerService,
        ISettingsService settingsService,
        IStringLocalizer<WorkItemLogsController> localizer,
        IWorkItemLogListService workItemLogListService,
        IMasterUser user, 
        IMapper mapper, 
        IAccessGroupsService accessGroupsService,
        IStringLocalizer<SharedResource> sharedLocalizer
    ) : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
    {
        _workItemLogCleanerService = workItemLogCleanerService;
        _workItemLogListService = workItemLogListService;
    }

    [PermissionAuthorize(PermissionEnum.WorkItemLogs)]
    public IActionResult Index(long workItemId = 0)
    {
        // The page is built from an empty query because the grid fills its rows through List.
        var vm = PrepareVM(new List<IndexViewModel>().AsQueryable());
        return View(vm);
    }

    [PermissionAuthorize(PermissionEnum.WorkItemLogs)]
    [HttpPost]
    public async Task<WorkItemLogListResponse> List(WorkItemLogListRequest request, long? workItemId)
    {
        // Overwrites the posted filter, so a request without workItemId lists logs for every work
        // item.
        request.FiltersSet.WorkItemId = workItemId;
        ListItemsResult<WorkItemLogListItem> result = await _workItemLogListService.ListAsync(
            request.FiltersSet,
            request.Sorters,
            request.Skip,
            request.Take);

        // request.Size is passed along with the list result for the grid's paging.
        return new WorkItemLogListResponse(result, request.Size);
    }

    [PermissionAuthorize(PermissionEnum.WorkItemLogs)]
    [HttpPost]
    public async Task<IActionResult> ExportToCsv(WorkItemLogListRequest request, long? workItemId, CancellationToken cancellationToken)
    {
        // The export is audited before any row is read.
        await AddAuditRecord(
            LoggableAction.Read,
            comment: "WorkItemLogs - export to CSV"
        );

        request.FiltersSet.WorkItemId = workItemId;
        // Gets the row cap from the base class. The headers are appended before streaming starts
        // because StreamCsvResponseAsync writes the body directly.
        int? rowLimit = await GetEffectiveCsvExportLimitAsync();
        Response.Headers.Append("Content-Disposition", "attachment; filename=WorkItemLogs.csv");
        Response.Headers.Append("Content-Type", "text/csv");

        // The CSV columns are, in order: level, time, message, work definition, project, agent and
        // work item id. Line breaks inside a message become spaces so each log stays on one CSV
        // line.
        await this.StreamCsvResponseAsync(
            _workItemLogListService.StreamAsync(request.FiltersSet, request.Sorters),
            cancellationToken,
            rowLimit,
            l => l.Level.ToString(),
            l => l.Time.ToDateTimeString(),
            l => l.Message.ReplaceLineBreakWithSpace(),
            l => l.WorkDefinition.Name,
            l => l.Project.Name,
            l => l.Agent!.Name,
            l => l.WorkItemId.ToString());

        // The stream has already written the body, so an empty result is returned.
        return new EmptyResult();
    }
}
