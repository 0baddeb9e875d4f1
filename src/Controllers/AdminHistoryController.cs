/*
 * Index renders the page from an empty set, and the grid then pages rows through List, which
 * forwards filters, sorters, paging and the optional userId to the list service. Each page answer
 * also carries the maintenance mode flag. ExportToCsv records an audit entry, reads the row limit
 * and sets the download headers. It then streams matching rows straight into the response body,
 * which is why it returns an empty result.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Extensions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;
using Master.Models.Tasks.Request;
using Master.Models.Tasks.Response;
using Master.Services.Extensions;
using Master.Services.Presentation;
using Master.Shared;
using Master.UserAuth.Permissions;

namespace Master.Controllers;

/// <summary>
/// The history of user account status changes (of one user when the query names its userId) and its
/// CSV export, for holders of AdminHistoryRead.
/// </summary>
[Authorize]
public class AdminHistoryController : AbstractTabulatorController, IPresentationController
{
    private readonly IAdminHistoryListService _adminHistoryListService;

    protected override Sections Section => Sections.AdminHistory;

    public AdminHistoryController(
        IAuditService auditService,
        IAdminHistoryListService adminHistoryListService,
        ISettingsService settingsService,
        IStringLocalizer<AdminHistoryController> localizer,
        IMasterUser user,
        IMapper mapper,
        IAccessGroupsService accessGroupsService,
        IStringLocalizer<SharedResource> sharedLocalizer
    ) : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
    {
        _adminHistoryListService = adminHistoryListService;
    }

    [PermissionAuthorize(PermissionEnum.AdminHistoryRead)]
    public IActionResult Index()
    {
        // No rows are queried here; the grid fetches them through List.
        return View(PrepareVM(new List<AdminHistoryListItem>().AsQueryable()));
    }

    [PermissionAuthorize(PermissionEnum.AdminHistoryRead)]
    [HttpPost]
    public async Task<AdminHistoryListResponse> List(AdminHistoryListRequest request, string? userId)
    {
        // userId is bound apart from the request model and passed through as it is.
        var result = await _adminHistoryListService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take, userId);
        // The maintenance flag is read on every page request, so the grid sees a change on its
        // next fetch.
        return new AdminHistoryListResponse(result.Items, result.Total, request.Size,
            (await _settingsService.GetMaintenanceModeAsync()).IsMaintenanceModeActivated());
    }

    [PermissionAuthorize(PermissionEnum.AdminHistoryRead)]
    [HttpPost]
    public async Task<IActionResult> ExportToCsv(AdminHistoryListRequest request, string? userId, CancellationToken cancellationToken)
    {
        // The audit entry is written before streaming starts, so an export cancelled midway is
        // still recorded.
        await AddAuditRecord(LoggableAction.Read, comment: "AdminHistory - export to CSV");

        int? rowLimit = await GetEffectiveCsvExportLimitAsync();
        // The headers must be set before the first row is written, because the response headers
        // are sent with the start of the body.
        Response.Headers.Append("Content-Disposition", "attachment; filename=AdminHistory.csv");
        Response.Headers.Append("Content-Type", "text/csv");

        // Columns are name, action time, status and comment. Line breaks in the comment become
        // spaces so that each history entry stays on one CSV line.
        await this.StreamCsvResponseAsync(
            _adminHistoryListService.StreamAsync(request.FiltersSet, request.Sorters, userId),
            cancellationToken,
            rowLimit,
            h => h.Name,
            h => h.ActionTime.ToDateTimeString(),
            h => h.Status,
            h => h.Comment.ReplaceLineBreakWithSpace());

        // The body is already written by the streaming call, so nothing more may be returned as
        // content.
        return new EmptyResult();
    }
}
