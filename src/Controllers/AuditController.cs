/*
 * The audit page is served at the fixed route /Audit, and its grid pages entries through List,
 * which queries the base class's AuditService and adds the maintenance mode flag. ExportToCsv
 * first records its own read in that same audit log, then reads the row limit, sets download
 * headers and streams every matching entry as CSV. It returns an empty result because the body is
 * written by the stream.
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
using EVVIVIO.Master.Common.ViewModels.Lists;
using Master.Models.Audit;
using Master.Services.Extensions;
using Master.Services.Presentation;
using Master.Shared;
using Master.UserAuth.Permissions;

namespace Master.Controllers;

/// <summary>
/// The audit log: the list of recorded user actions and its CSV export, for holders of AuditRead.
/// </summary>
[Authorize]
public class AuditController : AbstractTabulatorController, IPresentationController
{
    protected override Sections Section => Sections.Audit;

    public AuditController(
        IAuditService auditService,
        ISettingsService settingsService,
        IStringLocalizer<AuditController> localizer,
        IMasterUser user,
        IMapper mapper,
        IAccessGroupsService accessGroupsService,
        IStringLocalizer<SharedResource> sharedLocalizer
    ) : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
    {
    }

    /// <summary>
    /// The list page, at /Audit where the menu links to it.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.AuditRead)]
    [HttpGet("/Audit")]
    public IActionResult Audit()
    {
        // No entries are queried here; the grid loads them through List.
        return View(PrepareVM(new List<AuditListItem>().AsQueryable()));
    }

    [PermissionAuthorize(PermissionEnum.AuditRead)]
    [HttpPost]
    public async Task<AuditListResponse> List(AuditListRequest request)
    {
        // The same AuditService that records actions also lists them, with paging taken from the
        // request.
        var result = await AuditService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);
        return new AuditListResponse(result.Items, result.Total, request.Size,
            (await _settingsService.GetMaintenanceModeAsync()).IsMaintenanceModeActivated());
    }

    [PermissionAuthorize(PermissionEnum.AuditRead)]
    [HttpPost]
    public async Task<IActionResult> ExportToCsv(AuditListRequest request, CancellationToken cancellationToken)
    {
        // This record is written before any row is streamed, so a cancelled export is still
        // audited.
        await AddAuditRecord(LoggableAction.Read, comment: "Audit - export to CSV");

        int? rowLimit = await GetEffectiveCsvExportLimitAsync();
        // The headers are set before the body starts, after which they cannot change.
        Response.Headers.Append("Content-Disposition", "attachment; filename=Audit.csv");
        Response.Headers.Append("Content-Type", "text/csv");

        // There are eleven columns, from entry id to comment. A null comment gives an empty cell,
        // and line breaks in a comment become spaces so each entry stays on one CSV line.
        await this.StreamCsvResponseAsync(
            AuditService.StreamAsync(request.FiltersSet, request.Sorters),
            cancellationToken,
            rowLimit,
            l => l.Id.ToString(),
            l => l.User,
            l => l.DomainUserName,
            l => l.NameOfDomain,
            l => l.ActionTime.ToDateTimeString(),
            l => l.Action,
            l => l.Section,
            l => l.ChangedObject,
            l => l.ChangedObjectName,
            l => l.UserIpAddress,
            l => l.Comment?.ReplaceLineBreakWithSpace());

        // The response body is already written, so nothing more is returned.
        return new EmptyResult();
    }
}
