/*
 * Serves the pages and endpoints for a project's versions: a table of versions, uploading a new
 * version archive, editing and deleting a version, choosing the active version and downloading a
 * version's file. Most actions that touch one project first load it through _projectService and
 * pass it to ThrowExceptionIfAuthorizationIsfailed before reading or changing anything. Reads and
 * changes are written to the audit log through AddAuditRecord, and an ItemNotFoundException from
 * the services becomes a 404. The Index page renders only an empty table shell, and the rows come
 * from separate POSTs to List. During an upload, one stream is read in turn by archive detection,
 * the dependency check and the upload, and it is rewound before each later reader.
 */
using System.Text;
using System.Threading.Tasks;
using Asp.Versioning;
using AutoMapper;
using Master.Extensions;
using Master.Filters;
using Master.Models.Projects.Request;
using Master.Models.Projects.Response;
using Master.Services;
using Master.Services.Presentation;
using Master.Shared;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using NuGet.Versioning;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.BusinessLogic.Exceptions.Project;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Controllers;

/// <summary>
/// Every action requires an authenticated user. The request body size cap is lifted so that large
/// version archives can be posted, and exceptions that escape an action are handled by
/// CommonExceptionFilter.
/// </summary>
[Authorize]
[DisableRequestSizeLimit]
[TypeFilter(typeof(CommonExceptionFilter<ProjectVersionsController>))]
public class ProjectVersionsController : AbstractTabulatorController, IPresentationController
{
    /// <summary>
    /// _projectListService does the version work (list, create, update, delete, activate), while
    /// _projectService loads the owning project for permission checks and serves downloads.
    /// </summary>
    private readonly IProjectListService _projectListService;
    private readonly IEvvivioProjectService _evvivioProjectService;
    private readonly IProjectService _projectService;
    private readonly ILogger<ProjectVersionsController> _logger;
    private readonly IZipService _zipService;
    private readonly IAuthorizationService _authorizationService;

    /// <summary>
    /// Tells the base controller that this controller belongs to the ProjectVersions section.
    /// </summary>
    protected override Sections Section => Sections.ProjectVersions;

    public ProjectVersionsController(
        IAuditService auditService,
        IStringLocalizer<ProjectsController> localizer,
        IStringLocalizer<SharedResource> sharedLocalizer,
        IProjectListService projectListService,
        IEvvivioProjectService evvivioProjectService,
        IProjectService projectService,
        ILogger<ProjectVersionsController> logger,
        ISettingsService settingsService,
        IMapper mapper,
        IZipService zipService,
        IMasterUser user,
        IAccessGroupsService accessGroupsService,
        IAuthorizationService authorizationService)
        : base(
            localizer,
            sharedLocalizer,
            auditService,
            settingsService,
            user,
            mapper,
            accessGroupsService,
            authorizationService)
    {
        _projectListService = projectListService;
        _evvivioProjectService = evvivioProjectService;
        _projectService = projectService;
        _logger = logger;

        // Registers the code-page encodings so that Encoding.GetEncoding can return legacy code
        // pages in .NET Core; the registration applies to the whole process, not just this
        // controller.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        _zipService = zipService;
    }

    [ApiExplorerSettings(IgnoreApi = true)]
    [PermissionAuthorize(PermissionEnum.EditRead)]
    [HttpGet("{controller}/{projectId:int:min(1)}")]
    public async Task<IActionResult> Index(int projectId)
    {
        // The read is audited before the project is looked up, so a request that ends in a 404 is
        // still recorded.
        await AddAuditRecord(LoggableAction.Read);

        var project = await _projectListService.GetByIdAsync(projectId);
        if (project is null)
        {
            return NotFound();
        }

        // Load init data
        var requestSettings = HttpContext.GetRequestSettings();

        // The table starts with no rows; the page loads them later through the List action.
        var viewModel = PrepareVM(new List<ProjectVersionViewModelTable>().AsQueryable());

        ViewBag.ProjectId = projectId;
        ViewBag.ProjectName = project.Name;
        ViewBag.ActiveVersionId = project.ActiveVersion?.Id;
        // These flags are true when the user lacks Update or Create rights on the project's access
        // group, and the view uses them to disable the matching controls.
        ViewBag.IsUpdateDisabled = await IsDisableEditViewModelAsync(project.AccessGroupId, PermissionEnum.Update);
        ViewBag.IsCreateVersionDisabled =
            await IsDisableEditViewModelAsync(project.AccessGroupId, PermissionEnum.Create);
        return View(viewModel);
    }

    [PermissionAuthorize(PermissionEnum.EditRead)]
    [HttpPost]
    public async Task<ProjectVersionListResponse> List(ProjectVersionListRequest request, long projectId)
    {
        // The projectId from the request overwrites any ProjectId sent inside the filters, so the
        // list is always limited to that project.
        request.FiltersSet.ProjectId = projectId;

        // Skip and Take select one page of versions, and request.Size is passed to the response
        // along with the page.
        var list = await _projectListService.ListVersionsAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);
        return new ProjectVersionListResponse(list, request.Size);
    }

    [ApiExplorerSettings(IgnoreApi = true)]
    [PermissionAuthorize(PermissionEnum.Create)]
    [HttpGet("{controller}/Create/{projectId:int:min(1)}")]
    public async Task<IActionResult> Create(long projectId)
    {
        ProjectVersionViewModelCreate viewModel;

        try
        {
            var project = await _projectService.GetByIdAsync(projectId);
            await ThrowExceptionIfAuthorizationIsfailed(project, PermissionEnum.Create);

            // Gets the version data that prefills the upload form for this project.
            var projectVersion = await _projectListService.CreateVersionAsync(projectId);

            viewModel = Mapper.Map<ProjectVersionViewModelCreate>(projectVersion);
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }

        return View(viewModel);
    }

    [PermissionAuthorize(PermissionEnum.Create)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(ProjectVersionViewModelCreate inputVersion)
    {
        var project = await _projectService.GetByIdAsync(inputVersion.ProjectId);
        await ThrowExceptionIfAuthorizationIsfailed(project, PermissionEnum.Create);

        if (!NuGetVersionExtensions.TryParseNormalizeVersion(inputVersion.Version, out var versionNormalized))
        {
            ModelState.AddModelError(string.Empty, Localizer["VersionValidationError"]);
        }

        // Returns before touching the file, so a bad version string is reported without reading
        // the upload; this early return is not audited.
        if (!ModelState.IsValid)
        {
            return View(inputVersion);
        }

        // The using declaration disposes the receiver and its stream when the action ends, which
        // is after the upload has finished.
        using var fileReceiver = new FileReceiver(inputVersion.FormFile);

        if (!fileReceiver.TryGetStream())
        {
            ModelState.AddModelError(string.Empty, Localizer[fileReceiver.Error]);
        }

        // An upload that cannot be read is audited as a failed create, with the model state errors
        // as the message.
        if (!ModelState.IsValid)
        {
            await AddAuditRecord(LoggableAction.Create, inputVersion.ProjectId, GetModelStateErrors(), null);
            return View(inputVersion);
        }
        var projectVersionModel = Mapper.Map<ProjectVersionModel>(inputVersion);
        projectVersionModel.FileStream = fileReceiver.Stream;
        // The archive type is detected from the uploaded bytes and then mapped to the stored file
        // type.
        var archiveType = _zipService.GetArchiveType(fileReceiver.Stream);
        projectVersionModel.FileType = _zipService.GetFileType(archiveType);
        projectVersionModel.Version = versionNormalized.ToNormalizedString();
        // Detecting the archive type moved the stream position, so it is rewound before the
        // dependency check reads the same stream.
        fileReceiver.Stream.Position = 0;
        projectVersionModel.HasDependencies = await _evvivioProjectService.HasDependenciesAsync(fileReceiver.Stream, archiveType);

        // Rewound again because the dependency check consumed the stream; without this the upload
        // would store a truncated or empty file.
        projectVersionModel.FileStream.Position = 0;
        try
        {
            // A VersionMustBeHigherException is turned into a form error below instead of an error
            // page.
            var result = await _projectListService.UploadVersionAsync(projectVersionModel);
            await AddAuditRecord(
                LoggableAction.Create,
                result.Id,
                $"New version \"{result.Version}\" has been created for project \"{result.ProjectName}\"",
                $"Project: \"{result.ProjectName}\", version: \"{result.Version}\""
            );

            // On success the user returns to this project's version table.
            return RedirectToAction(nameof(Index), new { inputVersion.ProjectId });
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }
        catch (VersionMustBeHigherException)
        {
            ModelState.AddModelError(string.Empty, Localizer["NewVersionMustBeHigherError"]);
            return View(inputVersion);
        }
    }

    [ApiExplorerSettings(IgnoreApi = true)]
    [PermissionAuthorize(PermissionEnum.Edit)]
    [HttpGet("{controller}/Edit/{id:int:min(1)}")]
    public async Task<IActionResult> Edit(long id, CancellationToken cancellationToken)
    {
        try
        {
            // The GET paths that build the entry-point list pass true, while the paths that only
            // need ProjectId or IsActive pass false.
            var projectVersion = await _projectListService.GetVersionByIdAsync(id, true, cancellationToken);
            var project = await _projectService.GetByIdAsync(projectVersion.ProjectId);
            // Opening the form needs only Download rights on the project; Edit rights decide only
            // whether the form is shown disabled.
            await ThrowExceptionIfAuthorizationIsfailed(project, PermissionEnum.Download);

            ViewBag.IsDisabled =
                await IsDisableEditViewModelAsync(projectVersion.AccessGroupId, PermissionEnum.Edit);

            // The version's package entries fill the entry-point dropdown.
            ViewBag.EntryPoints = new SelectList(projectVersion.PackageEntries);

            var viewModel = Mapper.Map<ProjectVersionViewModelEdit>(projectVersion);
            await AddAuditRecord(LoggableAction.Read, projectVersion.Id, $"Version \"{projectVersion.Version}\" of project \"{projectVersion.ProjectName}\" was read", $"Project: \"{projectVersion.ProjectName}\", version: \"{projectVersion.Version}\"");
            return View(viewModel);
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }
    }

    [PermissionAuthorize(PermissionEnum.Edit)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Edit(ProjectVersionViewModelEdit projectVersionEdit, CancellationToken cancellationToken)
    {
        // Mapped before the checks so the invalid-model branch can audit the posted Id,
        // ProjectName and Version.
        var versionModel = Mapper.Map<ProjectVersionModel>(projectVersionEdit);
        try
        {
            // The stored version is loaded only to find its owning project, so Edit rights are
            // checked against that project and not against data in the post.
            var storedVersion = await _projectListService.GetVersionByIdAsync(projectVersionEdit.Id, false, cancellationToken);
            var project = await _projectService.GetByIdAsync(storedVersion.ProjectId);
            await ThrowExceptionIfAuthorizationIsfailed(project, PermissionEnum.Edit);
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }

        // Validation runs only after the permission check, so an unauthorized user never reaches
        // the update.
        if (ModelState.IsValid)
        {
            try
            {
                var result = await _projectListService.UpdateVersionAsync(versionModel);
                await AddAuditRecord(LoggableAction.Update, result.Id, $"Project version was edited successfully", result.ProjectName + " v " + result.Version);
                return RedirectToAction(nameof(Index), new { result.ProjectId });
            }
            catch (ItemNotFoundException)
            {
                return NotFound();
            }
        }

        // On invalid input the errors are audited, and the form is rebuilt from the stored version
        // (with entries) rather than from the posted values.
        await AddAuditRecord(LoggableAction.Update, versionModel.Id, GetModelStateErrors(), versionModel.ProjectName + " v " + versionModel.Version);
        var projectVersion = await _projectListService.GetVersionByIdAsync(projectVersionEdit.Id, true, cancellationToken);

        ViewBag.IsDisabled =
            await IsDisableEditViewModelAsync(projectVersion.AccessGroupId, PermissionEnum.Edit);

        ViewBag.EntryPoints = new SelectList(projectVersion.PackageEntries);

        var viewModel = Mapper.Map<ProjectVersionViewModelEdit>(projectVersion);
        return View(viewModel);
    }

    [ApiExplorerSettings(IgnoreApi = true)]
    [PermissionAuthorize(PermissionEnum.Delete)]
    [HttpGet("{controller}/Delete/{id:int:min(1)}")]
    public async Task<IActionResult> Delete(long id, string message = null)
    {
        // Set when DeleteConfirmed redirects back here after a failed delete.
        if (!string.IsNullOrEmpty(message))
        {
            ViewBag.ErrorMessage = message;
        }

        try
        {
            var projectVersion = await _projectListService.GetVersionByIdAsync(id, false, CancellationToken.None);
            var project = await _projectService.GetByIdAsync(projectVersion.ProjectId);
            await ThrowExceptionIfAuthorizationIsfailed(project, PermissionEnum.Delete);

            // The active version cannot be deleted, so its confirmation page is refused instead of
            // shown.
            if (projectVersion.IsActive)
            {
                return Forbid();
            }

            var model = Mapper.Map<ProjectVersionViewModelDelete>(projectVersion);
            await AddAuditRecord(LoggableAction.Read, projectVersion.Id, $"Version \"{projectVersion.Version}\" of project \"{projectVersion.ProjectName}\" was read", $"Project: \"{projectVersion.ProjectName}\", version: \"{projectVersion.Version}\"");
            return View(model);
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }
    }

    [PermissionAuthorize(PermissionEnum.Delete)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteConfirmed(long id)
    {
        try
        {
            var projectVersion = await _projectListService.GetVersionByIdAsync(id, false, CancellationToken.None);
            var project = await _projectService.GetByIdAsync(projectVersion.ProjectId);
            await ThrowExceptionIfAuthorizationIsfailed(project, PermissionEnum.Delete);

            // The catches below order the failure paths: references send the user back to the
            // confirmation page with a message, an active version sends them to the table, and any
            // other error shows a generic message.
            var result = await _projectListService.DeleteVersionByIdAsync(id);
            await AddAuditRecord(LoggableAction.Delete, id, $"Project version was deleted successfully", result.ProjectName);
            return RedirectToAction(nameof(Index), new { result.ProjectId });
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }
        catch (ReferencesFoundException ex)
        {
            _logger.LogError(ex, "");
            return RedirectToAction(nameof(Delete), new { id, message = Localizer["ProjectVersionUsedMessage"] });
        }
        catch (ActiveVersionDeleteException ex)
        {
            _logger.LogError(ex, "");
            return RedirectToAction(nameof(Index), new { id = ex.ProjectId });
        }
        catch (NotAuthorizedException)
        {
            // Rethrown so the general catch below does not swallow the failure, which leaves it to
            // the exception filter.
            throw;
        }
        catch (Exception)
        {
            // Any other failure returns to the confirmation page with the localized
            // DeleteProjectVersion message.
            return RedirectToAction(nameof(Delete), new { id, message = Localizer["DeleteProjectVersion"] });
        }
    }

    [ApiExplorerSettings(IgnoreApi = true)]
    [PermissionAuthorize(PermissionEnum.Update)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SetActiveVersion(long projectId, long selectedActiveVersionId)
    {
        try
        {
            // Called from the versions page without a view, so success returns an empty 200 and a
            // missing project or version returns a 404.
            var project = await _projectService.GetByIdAsync(projectId);
            await ThrowExceptionIfAuthorizationIsfailed(project, PermissionEnum.Update);

            var result = await _projectListService.SetActiveVersionAsync(projectId, selectedActiveVersionId);
            await AddAuditRecord(
                LoggableAction.Update,
                projectId,
                $"Active project version was edited successfully",
                result.ProjectName
            );
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }

        return Ok();
    }

    [ApiExplorerSettings(IgnoreApi = true)]
    [PermissionAuthorize(PermissionEnum.Download)]
    [HttpGet]
    [ActionName("Download")]
    public async Task<IActionResult> Download(
        long id,
        CancellationToken cancellationToken)
    {
        try
        {
            // A missing version can show up as null here or as an ItemNotFoundException later, and
            // both give a 404.
            var version = await _projectService.GetVersionAsync(id);
            if (version == null)
            {
                return NotFound();
            }
            var project = await _projectService.GetByIdAsync(version.ProjectId);
            await ThrowExceptionIfAuthorizationIsfailed(project, PermissionEnum.Download);

            // The download is audited before the file is fetched, so the record exists even if
            // fetching the file then fails.
            await AddAuditRecord(LoggableAction.Download, id, "Project version was downloaded successfully", version.Project.Name + " v " + version.Version);
            // The file is found by project id and version string, and the returned
            // FileStreamResult disposes the stream after the response is written.
            var stream = await _projectService.GetFileAsync(version.ProjectId, version.Version);
            return File(stream, "application/octet-stream", version.DownloadFileName);
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }
    }
}
