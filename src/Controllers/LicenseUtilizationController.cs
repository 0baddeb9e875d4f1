/*
 * Serves the license utilization page as an index view, a paged list and a CSV export, each gated
 * by the ViewLicenseUtilization permission. List and export both hand the request's filter set and
 * sorters, plus the client time zone offset read from request settings, to the list service. The
 * list returns one page chosen by Skip and Take. The export instead streams every matching row
 * into the response body through helpers inherited from the base controller.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Master.Shared;
using Master.UserAuth.Permissions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Master.Models.LicenseUtilization.Request;
using Master.Models.LicenseUtilization.Response;

namespace Master.Controllers
{
    public class LicenseUtilizationController : AbstractTabulatorController
    {
        private readonly ILicenseUtilizationListService _licenseUtilizationListService;

        public LicenseUtilizationController(
            ILicenseUtilizationListService licensesUtilizationListService,
            IAuditService auditService,
            ISettingsService settingsService,
            IMasterUser user,
            IMapper mapper,
            IStringLocalizer<LicenseUtilizationController> localizer,
            IStringLocalizer<SharedResource> sharedLocalizer,
            IAccessGroupsService accessGroupsService
        ) : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
        {
            _licenseUtilizationListService = licensesUtilizationListService;
        }

        protected override Sections Section => Sections.LicenseUtilization;

        [PermissionAuthorize(PermissionEnum.ViewLicenseUtilization)]
        public IActionResult Index()
        {
            IndexViewModel<LicenseUtilizationListItem> viewModel = new IndexViewModel<LicenseUtilizationListItem> { ControllerName = ControllerName };

            return View(viewModel);
        }

        [PermissionAuthorize(PermissionEnum.ViewLicenseUtilization)]
        [HttpPost]
        public async Task<LicenseUtilizationListResponse> List(LicenseUtilizationListRequest request, string licenseUID)
        {
            // An explicit License fast filter in the request takes precedence over the licenseUID
            // argument. Only when no such filter exists and a UID is supplied is the UID resolved
            // to its license. A License filter is then added whose value is that license's numeric
            // Id as a string, not the UID itself.
            if (!request.FiltersSet.FastFilters.Any(f => f.ElementType == EVVIVIO.Master.Common.Models.Enums.FilterElements.License) && licenseUID != null)
            {
                var license = await _licenseUtilizationListService.GetLicenseByUid(licenseUID);
                request.FiltersSet.FastFilters.Add(new EVVIVIO.Master.Common.Filters.Models.Filters.FastFilterItem 
                {
                    ElementType = EVVIVIO.Master.Common.Models.Enums.FilterElements.License,
                    Value = license.Id.ToString()
                });
            }

            // The offset travels to the service together with the filters, sorters and paging
            // values.
            int clientTimeZoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;
            ListItemsResult<LicenseUtilizationListItem> result =
                await _licenseUtilizationListService.ListAsync(request.FiltersSet, request.Sorters, clientTimeZoneOffset, request.Skip, request.Take);

            // Total is the count across all pages, not just the returned items, and request.Size
            // is echoed back alongside it.
            return new LicenseUtilizationListResponse(result.Items, result.Total, request.Size);
        }

        [PermissionAuthorize(PermissionEnum.ViewLicenseUtilization)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(LicenseUtilizationListRequest request, CancellationToken cancellationToken)
        {
            // The audit record is written before any data is streamed, so the export is logged
            // even if it is later cancelled or fails.
            await AddAuditRecord(EVVIVIO.Master.Common.Models.Enums.LoggableAction.Export, null, "LicenseUtilization - export to CSV");

            int clientTimeZoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;

            // The limit may be null and is handed to the streaming helper unchanged.
            int? csvExportLimit = await GetEffectiveCsvExportLimitAsync();

            // Headers must be set here, because they can no longer be changed once the body starts
            // being written.
            Response.Headers.Append("Content-Disposition", "attachment; filename=licence-utilization.csv");
            Response.Headers.Append("Content-Type", "text/csv");
            
            // StreamAsync takes no Skip or Take, so the export covers all matching rows up to the
            // limit. CSV columns follow the order of the selectors, and a missing start or end
            // time becomes an empty field.
            await StreamCsvResponseAsync(
                _licenseUtilizationListService.StreamAsync(request.FiltersSet, request.Sorters, clientTimeZoneOffset),
                cancellationToken,
                csvExportLimit,
                l => l.LicenseUID,
                l => l.LicenseName,
                l => l.UserID,
                l => l.UtilizeStartTime.HasValue ? l.UtilizeStartTime.ToString() : string.Empty,
                l => l.UtilizeEndTime.HasValue ? l.UtilizeEndTime.ToString() : string.Empty,
                l => l.LicenseRequester.ToString(),
                l => l.WorkDefentionName
            );

            // The body has already been written by the streaming helper, so an empty result keeps
            // MVC from writing anything more.
            return new EmptyResult();
        }
    }
}
