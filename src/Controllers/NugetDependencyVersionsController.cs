/*
 * Serves the pages for the versions of one NuGet dependency: a detail page, a paged version list,
 * uploading a new package version, downloading a file and deleting a single version. Uploads go to
 * the package indexing service, and every other read or delete goes through the dependency list
 * service, keyed by the dependency name passed as id. The create, download and show-detail actions
 * write an audit record after their main work succeeds, so a failed step leaves no record. After a
 * delete, the user returns to the dependency page or to the dependency list, depending on how many
 * versions existed beforehand.
 */
using Master.Models.NugetDependencies;
using Master.Services;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Master.ViewModels.NugetDependencies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.NuGetServer.Core.Services.Indexing;
using Master.Services.Presentation;
using AutoMapper;

namespace Master.Controllers;


[Authorize]
[DisableRequestSizeLimit]
public class NugetDependencyVersionsController : AbstractTabulatorController, IPresentationController
{
    private readonly ILogger<DependencyVersionsController> _logger;
    private readonly INugetDependencyListService _nugetDependencyListService;
    private readonly IPackageIndexingService _packageIndexingService;

    protected override Sections Section => Sections.NugetDependencyVersions;

    public NugetDependencyVersionsController(IAuditService auditService, ISettingsService settingsService, IStringLocalizer<Shared.SharedResource> localizer, ILogger<DependencyVersionsController> logger, IMapper mapper, IMasterUser user, IAccessGroupsService accessGroupsService, INugetDependencyListService nugetDependencyListService, IPackageIndexingService packageIndexingService)
        : base(localizer, localizer, auditService, settingsService, user, mapper, accessGroupsService)
    {
        _logger = logger;
        _nugetDependencyListService = nugetDependencyListService;
        _packageIndexingService = packageIndexingService;
    }

    [PermissionAuthorize(PermissionEnum.NugetDependencyShow)]
    public async Task<IActionResult> Index(string id)
    {
        await AddAuditRecord(LoggableAction.ShowDetail);

        var dbqueryModel = await _nugetDependencyListService.GetNugetDependencyInfoModel(id);

        // The id is cast to int, and Tags keeps only the first tag, or null when the list is
        // empty. Versions is prepared from an empty query, so this action hands the view no
        // version rows.
        var model = new NugetDependencyVersionsViewModel
        {
            Dependency = new DependencyViewModel
            {
                Id = (int)dbqueryModel.Id,
                Name = dbqueryModel.Name,
                Description = dbqueryModel.Description,
                Tags = dbqueryModel.Tags.FirstOrDefault()
            },
            Versions = PrepareVM(new List<NugetDependencyVersionListItem>().AsQueryable())
        };
        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.NugetDependencyVersionsList)]
    [HttpPost]
    public async Task<NugetDependencyVersionsListResponse> List(NugetDependencyVersionsListRequest request)
    {
        try
        {
            // Filtering, sorting and paging are all applied by the service. Only the Skip/Take
            // window and the overall Total come back, and the page size is passed on for the
            // response.
            var dbquery = await _nugetDependencyListService.VersionsListAsync
            (
                request.BaseEntityId,
                request.FiltersSet, request.Sorters,
                request.Skip, request.Take
            );
            return new NugetDependencyVersionsListResponse(dbquery.Items, dbquery.Total, request.Size);
        }
        catch (Exception e)
        {
            // The full exception text is logged, and the bare throw rethrows the exception with
            // its original stack trace.
            _logger.LogError(e.ToString());
            throw;
        }
    }

    [PermissionAuthorize(PermissionEnum.NugetDependencyVersionCreate)]
    public IActionResult Create(string nugetDependencyName)
    {
        var model = new NugetDependencyVersionViewModelCreate
        {
            OriginalNugetName = nugetDependencyName,
            Version = new DependencyVersionViewModelCreate()
        };
        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.NugetDependencyVersionCreate)]
    [HttpPost]
    public async Task<IActionResult> Create(NugetDependencyVersionViewModelCreate model)
    {
        // The receiver is disposed when the action returns, which covers both the error paths and
        // the redirect.
        using var fileReceiver = new FileReceiver(model.Version.File);
        if (!fileReceiver.TryGetStream())
        {
            // The empty key attaches the message to the whole model rather than to a field, and
            // the form is shown again with the user's input.
            ModelState.AddModelError(string.Empty, Localizer[fileReceiver.Error]);
            return View(model);
        }

        // RequestAborted lets indexing stop if the client disconnects during a large upload.
        var result = await _packageIndexingService
            .IndexAsync(fileReceiver.Stream, HttpContext.RequestAborted);
        if (result == PackageIndexingResult.PackageAlreadyExists)
        {
            ModelState.AddModelError(string.Empty, Localizer["NameAlreadyExistsMessage", Localizer["Dependency"]]);
            return View(model);
        }

        await AddAuditRecord(LoggableAction.Create);

        // The redirect uses the name the form was opened with, not a name read from the uploaded
        // package.
        return RedirectToAction("Index", new { id = model.OriginalNugetName });
    }

    [PermissionAuthorize(PermissionEnum.NugetDependencyVersionsList)]
    public async Task<IActionResult> Download(int id)
    {
        var (file, fileName) = await _nugetDependencyListService.DownloadNugetDependencyAsync(id);
        await AddAuditRecord(LoggableAction.Download, id, "Dependency was downloaded successfully");
        // The octet-stream content type serves the package as a generic binary download under the
        // name returned by the service.
        return File(file, "application/octet-stream", fileName);
    }

    [PermissionAuthorize(PermissionEnum.NugetDependencyVersionDelete)]
    public async Task<IActionResult> Delete(string id, string version)
    {
        var nugetDependencyVersion = await _nugetDependencyListService.GetNugetDependencyInfoModel(id);
        // Returns 404 when the dependency is unknown or the requested version is not among its
        // versions.
        if (nugetDependencyVersion == null || !nugetDependencyVersion.Versions.Contains(version))
        {
            return NotFound();
        }

        var model = new NugetDependencyVerionViewModelDelete
        {
            Name = id,
            Id = (int)nugetDependencyVersion.Id,
            Version = version,
            Versions = nugetDependencyVersion.Versions,
            Description = nugetDependencyVersion.Description,
        };

        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.NugetDependencyVersionDelete)]
    [HttpPost]
    public async Task<IActionResult> Delete(NugetDependencyVerionViewModelDelete model)
    {
        try
        {
            // Delete the specific version
            await _nugetDependencyListService.DeleteNugetDependencyVersionAsync(
                model.Name,
                model.Version);
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }

        // Redirect to the index of the current project if it still has more then one version
        if (model.Versions.Length > 1)
        {
            // Versions holds the list from before the delete. With ["1.0","2.0"], deleting "2.0"
            // gives a length of 2, and one version is still left to show.
            return RedirectToAction("Index", new { id = model.Name });
        }

        // Overwise redirect to the NuGetDependency list
        return RedirectToAction("Index", "NugetDependencies");
    }
}
