/*
 * Serves the NuGet dependency pages. It lists packages in pages, streams the filtered list as CSV,
 * creates a dependency by indexing an uploaded package, previews a package's nuspec, opens edit
 * and delete forms, and deletes every version of a package by name. Auditing, localization, CSV
 * streaming and the export limit come from AbstractTabulatorController, and the Section override
 * is what this controller gives that base. The page loads empty and fills its rows through List,
 * which passes the request's filters, sorters and paging to the list service. Errors in List and
 * export are logged and then rethrown. Errors in nuspec reading are swallowed and answered with an
 * empty model.
 */
using AutoMapper;
using Master.Models;
using Master.Models.NugetDependencies;
using Master.Services;
using Master.Services.Presentation;
using Master.Shared;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Extensions;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.NuGetServer.Core.Services.Indexing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Master.Controllers
{
    /// <summary>
    /// Authorize requires a signed-in user for every action, including ReadNuspec, which has no
    /// permission attribute of its own. DisableRequestSizeLimit lets package uploads go past the
    /// server's default body size.
    /// </summary>
    [Authorize]
    [DisableRequestSizeLimit]
    public class NugetDependenciesController : AbstractTabulatorController, IPresentationController
    {
        private readonly INugetDependencyListService _nugetDependencyListService;
        private readonly IPackageIndexingService _packageIndexingService;
        private readonly ILogger<DependenciesController> _logger;

        protected override Sections Section => Sections.NugetDependencies;

        public NugetDependenciesController(
            INugetDependencyListService nugetDependencyListService,
            IPackageIndexingService packageIndexingService,
            IAuditService auditService,
            ISettingsService settingsService,
            IStringLocalizer<SharedResource> localizer,
            IStringLocalizer<SharedResource> sharedLocalizer,
            ILogger<DependenciesController> logger,
            IMapper mapper,
            IMasterUser user,
            IAccessGroupsService accessGroupsService
        ) : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
        {
            _nugetDependencyListService = nugetDependencyListService;
            _packageIndexingService = packageIndexingService;
            _logger = logger;
        }
        
        [PermissionAuthorize(PermissionEnum.NugetDependencyRead)]
        public async Task<IActionResult> Index()
        {
            // The view is prepared from an empty queryable; the actual rows arrive later through
            // List.
            await AddAuditRecord(LoggableAction.Read);
            return View(PrepareVM(new List<NugetDependencyListItem>().AsQueryable()));
        }
        
        [PermissionAuthorize(PermissionEnum.NugetDependencyRead)]
        [HttpPost]
        public async Task<NugetDependencyListResponse> List(NugetDependencyListRequest request)
        {
            try
            {
                // Skip and Take select the page, and the total count returned with the items lets
                // the response work out paging together with the requested Size.
                var listResult = await _nugetDependencyListService.ListAsync(request.FiltersSet, request.Sorters,
                    request.Skip, request.Take);

                return new NugetDependencyListResponse(listResult.Items, listResult.Total, request.Size);
            }
            catch (Exception exception)
            {
                // The full exception text is logged, and the rethrow still sends the original
                // error to the caller.
                _logger.LogError(exception.ToString());
                throw;
            }
        }

        [PermissionAuthorize(PermissionEnum.NugetDependencyRead)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(NugetDependencyListRequest request, CancellationToken cancellationToken)
        {
            try
            {
                // The export is audited before any data is streamed.
                await AddAuditRecord(LoggableAction.Read, null, "Nuget Dependencies - export to CSV");
                var csvLimit = await GetEffectiveCsvExportLimitAsync();
                // Headers are set before streaming starts, because they cannot be changed once the
                // body has begun to be written.
                Response.Headers.Append(HeaderNames.ContentDisposition, "attachment; filename=nugetDependencies.csv");
                Response.Headers.Append(HeaderNames.ContentType, "text/csv");

                // Columns are Name, Description, LastVersion, Authors, Tags and CreatedOn. Line
                // endings are stripped from the description so each package stays on one row, and
                // a null description becomes empty. For Authors ["A;B", "C"], joining gives "A;B,
                // C" and replacing semicolons gives "A, B, C".
                await StreamCsvResponseAsync<NugetDependencyListItem>(
                    _nugetDependencyListService.StreamAsync(request.FiltersSet, request.Sorters),
                    cancellationToken,
                    csvLimit,
                    d => d.Name,
                    d => d.Description?.ReplaceLineEndings("") ?? string.Empty,
                    d => d.LastVersion,
                    d => string.Join(", ", d.Authors).Replace(";", ", "),
                    d => string.Join(", ", d.Tags).Replace(";", ", "),
                    d => d.CreatedOn.ToString(CultureInfo.CurrentCulture)
                );

                // The CSV has already been written to the response, so no further result body is
                // produced.
                return new EmptyResult();
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.ToString());
                throw;
            }
        }
        
        [PermissionAuthorize(PermissionEnum.NugetDependencyCreate)]
        public IActionResult Create()
        {
            // Version is created up front so the form can bind the nested File field.
            return View(new DependencyViewModelCreate
            {
                Version = new DependencyVersionViewModelCreate()
            });
        }
        
        [PermissionAuthorize(PermissionEnum.NugetDependencyCreate)]
        [HttpPost]
        public async Task<IActionResult> Create(DependencyViewModelCreate model)
        {
            // The using declaration disposes the receiver at the end of the method, including on
            // the early returns.
            using var fileReceiver = new FileReceiver(model.Version.File);

            if (!fileReceiver.TryGetStream())
            {
                // The receiver's error is a resource key, localized here and shown above the
                // redisplayed form.
                ModelState.AddModelError(string.Empty, Localizer[fileReceiver.Error]);
                return View(model);
            }
            
            // RequestAborted cancels indexing if the client disconnects during a large upload.
            var packageIndexingResult = await _packageIndexingService.IndexAsync(fileReceiver.Stream, HttpContext.RequestAborted);
            // Only a duplicate package is turned into a form error; any other indexing result
            // continues to the audit record and the redirect.
            if (packageIndexingResult == PackageIndexingResult.PackageAlreadyExists)
            {
                ModelState.AddModelError(string.Empty,
                    Localizer["NameAlreadyExistsMessage", new[] { Localizer["Dependency"] }]);
                return View(model);
            }

            await AddAuditRecord(LoggableAction.Add);
            return RedirectToAction(nameof(Index));
        }

        [PermissionAuthorize(PermissionEnum.NugetDependencyEdit)]
        public async Task<IActionResult> Edit(string id)
        {
            var viewModel = await _nugetDependencyListService.GetNugetDependencyInfoModel(id);
            if (viewModel == null)
            {
                return NotFound();
            }
            // Tags are flattened into one string so the edit form can show them in a single text
            // field.
            viewModel.TagsAsString = viewModel.Tags.CreateValuesString();

            return View(viewModel);
        }

        /// <summary>
        /// Form size limits are raised to int.MaxValue so whole package files can be posted just
        /// for preview.
        /// </summary>
        [HttpPost]
        [RequestFormLimits(ValueLengthLimit = int.MaxValue, MultipartBodyLengthLimit = int.MaxValue)]
        public JsonResult ReadNuspec()
        {
            try
            {
                // Every path, including no file, an unreadable file or any exception, returns
                // JSON, falling back to an empty NuspecModel. Only the first posted file is read.
                if (!Request.Form.Files.Any())
                {
                    return Json(new NuspecModel());
                }

                var file = Request.Form.Files[0];
                using var fileReceiver = new FileReceiver(file);
                if (!fileReceiver.TryGetStream())
                {
                    return Json(new NuspecModel());
                }

                var nuspec = NugetReader.ReadNuspec(fileReceiver.Stream);
                return Json(nuspec);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.ToString());
                return Json(new NuspecModel());
            }
        }

        [PermissionAuthorize(PermissionEnum.NugetDependencyDelete)]
        public async Task<IActionResult> Delete(string id)
        {
            var nugetDependencyInfoModel = await _nugetDependencyListService.GetNugetDependencyInfoModel(id);
            if (nugetDependencyInfoModel == null)
            {
                return NotFound();
            }

            // Name takes the route id, and the POST action deletes by this Name. The stored Id is
            // cast to int for the form.
            var viewModel = new DependencyViewModelDelete
            {
                Name = id,
                Id = (int)nugetDependencyInfoModel.Id,
                Description = nugetDependencyInfoModel.Description
            };

            return View(viewModel);
        }

        [PermissionAuthorize(PermissionEnum.NugetDependencyDelete)]
        [HttpPost]
        public async Task<IActionResult> Delete(DependencyViewModelDelete model)
        {
            try
            {
                // All versions sharing this name are removed. If the service reports no such item,
                // the request gets a 404 instead of a redirect.
                await _nugetDependencyListService.DeleteAllVersionsOfNugetDependencyAsync(model.Name);
            }
            catch (ItemNotFoundException)
            {
                return NotFound();
            }

            return RedirectToAction(nameof(Index));
        }
    }
}
