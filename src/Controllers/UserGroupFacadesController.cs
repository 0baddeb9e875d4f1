/*
 * Drives the user-group-facade list page on top of AbstractTabulatorController. Index renders the
 * page with no rows and records a view audit. List answers the grid's POST with one page from the
 * facade list service, using the request's filters, sorters, skip and take and the client
 * time-zone offset. Edit GET loads a group and the users that can be assigned. Edit POST saves the
 * participants, reloads the group and writes an audit entry. ExportToCsv streams filtered rows as
 * CSV. Each action is gated by a permission attribute, and FilterFields describes which columns
 * can be filtered.
 */
using Master.Models.UserGroupsFacade.Request;
using Master.Models.UserGroupsFacade.Response;
using Master.Services.Presentation;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Master.ViewModels.UserGroupsFacade;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Sections = EVVIVIO.Master.Common.Enums.Sections;

namespace Master.Controllers;

public class UserGroupFacadesController : AbstractTabulatorController, IPresentationController
{
    private readonly IUserGroupsFacadeListService _facadeListService;
    private readonly IFiltersService _filtersService;
    private readonly ILogger<UserGroupFacadesController> _logger;

    public UserGroupFacadesController(
        ISettingsService settingsService,
        IStringLocalizer<UserGroupFacadesController> localizer,
        IStringLocalizer<Shared.SharedResource> sharedLocalizer,
        IAuditService auditService,
        IMasterUser user,
        AutoMapper.IMapper mapper,
        IAccessGroupsService accessGroupsService,
        IUserGroupsFacadeListService facadeListService,
        IFiltersService filtersService,
        ILogger<UserGroupFacadesController> logger) : base(localizer, sharedLocalizer,
        auditService, settingsService, user, mapper, accessGroupsService)
    {
        _facadeListService = facadeListService;
        _filtersService = filtersService;
        _logger = logger;
    }

    protected override Sections Section => Sections.UserGroupFacades;

    /// <summary>
    /// Each entry pairs a localized label with a UserGroupFacadesListItem property name taken
    /// through nameof, so renaming a property keeps the filter key in step. Every field, including
    /// the IsActiveDirectoryGroup flag and the Users and Admins columns, is declared as a string
    /// filter.
    /// </summary>
    protected override List<FilterTypeDescription> FilterFields
    {
        get
        {
            return new List<FilterTypeDescription>
            {
                new()
                    { DisplayName = Localizer["Name"], FullName = nameof(UserGroupFacadesListItem.Name), TypeName = TypeFilterName.String },
                new()
                {
                    DisplayName = Localizer["Description"],
                    FullName = nameof(UserGroupFacadesListItem.Description),
                    TypeName = TypeFilterName.String
                },
                new()
                {
                    DisplayName = Localizer["IsActiveDirectoryGroup"],
                    FullName = nameof(UserGroupFacadesListItem.IsActiveDirectoryGroup),
                    TypeName = TypeFilterName.String
                },
                new()
                    { DisplayName = Localizer["Users"], FullName = nameof(UserGroupFacadesListItem.Users), TypeName = TypeFilterName.String },
                new()
                    { DisplayName = Localizer["Admins"], FullName = nameof(UserGroupFacadesListItem.Admins), TypeName = TypeFilterName.String }
            };
        }
    }

    [PermissionAuthorize(PermissionEnum.UserGroupsFacadeRead)]
    public new async Task<IActionResult> Index()
    {
        await AddAuditRecord(LoggableAction.View);
        return View(PrepareVM(new List<UserGroupFacadesListItem>().AsQueryable()));
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.UserGroupsFacadeRead)]
    public async Task<UserGroupFacadesListResponse> List(UserGroupFacadesListRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            var timezone = HttpContext.GetRequestSettings().ClientTimeZoneOffset;

            // Paging is driven by the request's Skip and Take. The time-zone offset is passed
            // along with them to the service.
            var data = await _facadeListService.ListAsync(
                request.FiltersSet,
                request.Sorters,
                timezone,
                request.Skip,
                request.Take,
                cancellationToken);
            // The response is built from the requested page Size, not from the number of items
            // returned.
            return new UserGroupFacadesListResponse(data, request.Size);
        }
        catch (Exception e)
        {
            // The full exception text is logged before rethrowing, so the client still receives
            // the failure.
            _logger.LogError(e.ToString());
            throw;
        }
    }

    [HttpGet]
    [PermissionAuthorize(PermissionEnum.UserGroupsFacadeEditRights)]
    public async Task<IActionResult> Edit(int id, CancellationToken cancellationToken)
    {
        // `is not {} group` both checks for null and binds the loaded group for use below.
        if (await _facadeListService.GetByIdAsync(id, cancellationToken) is not {} group)
        {
            return NotFound();
        }

        var viewModel = new UserGroupsFacadeViewModelEdit(group)
        {
            AssignableUsers = await FetchAvailableUsers(null, null)
        };

        return View(viewModel);
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.UserGroupsFacadeEditRights)]
    public async Task<IActionResult> Edit(UserGroupsFacadeViewModelEdit model, CancellationToken cancellationToken)
    {
        // On validation failure, the posted model is shown again as it was submitted.
        if (!ModelState.IsValid)
        {
            return View(model);
        }

        // Only the id and the user list go to the service. The posted Name is used below only for
        // the audit text.
        await _facadeListService.UpdateUserGroupParticipants(model.Id, model.Users, cancellationToken);

        // The group is reread after the update, and its stored name is compared with the posted
        // one.
        var group = await _facadeListService.GetByIdAsync(model.Id, cancellationToken);
        // If the stored name is "Ops" and the posted one is "Ops2", the message quotes "Ops" and
        // the audit value is "Ops2". When the names match, a plain edit message is recorded
        // instead.
        if (group.Name != model.Name)
        {
            await AddAuditRecord(LoggableAction.Edit, model.Id,
                $"User group has been edited. Deleted groups: \"{group.Name}\"", model.Name ?? "");
        }
        else
        {
            await AddAuditRecord(LoggableAction.Edit, model.Id,"User group has been edited.", model.Name);
        }
        
        return RedirectToAction("Index");
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.UserGroupsFacadeRead)]
    public async Task<IActionResult> ExportToCsv(UserGroupFacadesListRequest request, CancellationToken cancellationToken)
    {
        var clientTimeZoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;
        // The effective limit is resolved before streaming starts and is passed to the streaming
        // helper.
        var csvExportLimit = await GetEffectiveCsvExportLimitAsync();

        await AddAuditRecord(LoggableAction.View, null, "UserGroupFacades - export to CSV");

        // Headers are appended before any body bytes are written, because they can no longer
        // change once the response has started.
        Response.Headers.Append("Content-Disposition", "attachment; filename=userGroups.csv");
        Response.Headers.Append("Content-Type", "text/csv");

        // Each selector produces one CSV column, in the order Name, Description,
        // IsActiveDirectoryGroup, Users, Admins. Line endings are stripped from Description so
        // that each group stays on one row, and a null description becomes empty. Users and Admins
        // are joined with commas.
        await StreamCsvResponseAsync(
            _facadeListService.StreamAsync(request.FiltersSet, request.Sorters, clientTimeZoneOffset),
            cancellationToken,
            csvExportLimit,
            u => u.Name,
            u => u.Description?.ReplaceLineEndings("") ?? string.Empty,
            u => u.IsActiveDirectoryGroup.ToString(),
            u => string.Join(",", u.Users),
            u => string.Join(",", u.Admins));

        // The body has already been written by the streaming call, so the action returns an
        // EmptyResult.
        return new EmptyResult();
    }

    private async Task<List<SelectListItem>> FetchAvailableUsers(string? searchTerm, string? id)
    {
        // Each user becomes a SelectListItem whose text is Title and whose value is Id.
        return (await _filtersService.ListUserAsync(searchTerm, id))
            .Select(u => new SelectListItem(u.Title, u.Id)).ToList();
    }
}
