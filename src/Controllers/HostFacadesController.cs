/*
 * Serves a host list section: Index renders the page with an empty model, List returns one
 * filtered, sorted page of rows, ExportToCsv streams every matching row as CSV up to an effective
 * limit, and Details shows one record with its access group name filled in. All three come from
 * the host facade list service. Index, ExportToCsv and Details write an audit record, while List
 * does not.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Master.Controllers;
using Master.Filters;
using Master.Models.Hosts.Request;
using Master.Models.Hosts.Response;
using Master.Services.Presentation;
using Master.Shared;
using Master.ViewModels.Hosts;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;

namespace Master.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user, and exceptions are handled by a filter typed to
    /// this controller.
    /// </summary>
    [Authorize]
    [TypeFilter(typeof(CommonExceptionFilter<HostFacadesController>))]
    public class HostFacadesController : AbstractTabulatorController, IPresentationController
    {
        private readonly IHostFacadeListService _hostFacadeListService;
        private readonly IAccessGroupsService _groupsService;

        protected override Sections Section => Sections.HostFacades;

        /// <summary>
        /// The list is rebuilt on each access, so the localized display names follow the current
        /// request culture.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields => new List<FilterTypeDescription>()
        {
            new FilterTypeDescription() { DisplayName = Localizer["Name"], FullName = "Host.Name", TypeName = "String", EnumNames = Array.Empty<string>()},
            new FilterTypeDescription() { DisplayName = Localizer["Description"], FullName = "Host.Description", TypeName = "String"},
            new FilterTypeDescription() { DisplayName = Localizer["Version"], FullName = "HostVersion", TypeName = "String"}
        };

        /// <summary>
        /// The localizer is typed to HostsController, so resource strings are looked up under that
        /// controller rather than this one.
        /// </summary>
        public HostFacadesController(
            IHostFacadeListService hostFacadeListService,
            IStringLocalizer<HostsController> localizer,
            IStringLocalizer<SharedResource> sharedLocalizer,
            IAuditService auditService,
            IAccessGroupsService groupsService,
            ISettingsService settingsService,
            IMasterUser user,
            IMapper mapper) : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, groupsService)
        {
            _hostFacadeListService = hostFacadeListService;
            // The groups service goes to the base class and is also kept here for the group-name
            // lookup in Details.
            _groupsService = groupsService;

        }

        [PermissionAuthorize(PermissionEnum.ReadModule)]
        public async Task<IActionResult> Index()
        {
            await AddAuditRecord(LoggableAction.Read);
            var requestSettings = HttpContext.GetRequestSettings();

            // The view model is built from an empty sequence, and table rows are fetched
            // separately through List.
            var dummyData = new List<HostViewModel>();
            var indexViewModel = PrepareVM(dummyData.AsQueryable());

            return View(indexViewModel);
        }

        [PermissionAuthorize(PermissionEnum.ReadModule)]
        [HttpPost]
        public async Task<HostFacadeListResponse> List(HostFacadeListRequest request)
        {
            // Skip and Take select the page, and request.Size is passed through to the response
            // alongside the results.
            var result = await _hostFacadeListService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);

            return new HostFacadeListResponse(result, request.Size);
        }

        [PermissionAuthorize(PermissionEnum.ReadModule)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(HostFacadeListRequest request, CancellationToken cancellationToken)
        {
            // The audit record is written before any headers or body are sent.
            await AddAuditRecord(LoggableAction.Read, comment: "Hosts - export to CSV");

            // Apply CSV export limit guardrail
            var csvExportLimit = await GetEffectiveCsvExportLimitAsync();

            // Headers must be set before streaming starts, because they cannot be changed once the
            // body has begun.
            Response.Headers.Append("Content-Disposition", "attachment; filename=hosts.csv");
            Response.Headers.Append("Content-Type", "text/csv");

            // No Skip or Take is passed here, so the stream yields every matching row and the
            // export limit is the only cap. Line breaks are stripped from descriptions to keep
            // each record on one line. Agent names are comma-joined, and dates use a fixed
            // invariant format.
            var itemsStream = _hostFacadeListService.StreamAsync(request.FiltersSet, request.Sorters);
            await StreamCsvResponseAsync(itemsStream, cancellationToken, csvExportLimit,
                h => h.Host.Name, h => string.Join(",", h.Agents.Select(s => s.Name)),
                h => h.Description?.ReplaceLineEndings("") ?? string.Empty, h => h.Version, h => h.AccessGroup != null ? h.AccessGroup.Name : string.Empty,
                h => h.CreatedOn.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                h => h.ModifiedOn.HasValue ? h.ModifiedOn.Value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : string.Empty);

            // The CSV body has already been written to Response, so an empty result is returned.
            return new EmptyResult();
        }

        [PermissionAuthorize(PermissionEnum.ReadModule)]
        public async Task<IActionResult> Details(long id)
        {
            var host = await _hostFacadeListService.GetByIdAsync(id);
            // An unknown id returns 404 without writing an audit record.
            if (host == null)
            {
                return NotFound();
            }

            var hostModel = Mapper.Map<Master.ViewModels.Hosts.HostFacadeViewModel>(host);
            // The group name is looked up only when the mapped model carries an access group id.
            if (hostModel.AccessGroupId != null)
            {
                hostModel.Group = (await _groupsService.FindAsync(hostModel.AccessGroupId.Value)).Name;
            }

            // The record id and host name are logged only after a successful lookup.
            await AddAuditRecord(LoggableAction.Read, host.Id, $"Host \"{host.Name}\" was read", host.Name);
            return View(hostModel);
        }

    }
}
