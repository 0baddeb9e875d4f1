/*
 * Serves the pages and endpoints for managing the versions of one project template: listing them,
 * uploading a new version archive, editing version details, deleting, downloading and choosing the
 * active version. Most actions first load the template or version through the template service and
 * check the caller's rights against that template through the base controller. They then hand the
 * change to the list or template service and write an audit record. Uploaded files go through
 * FileReceiver and the zip service, which detect the archive type and dependencies before the
 * stream is stored. Failed form posts re-render their view with model-state errors and rebuild the
 * view data, because ViewBag does not survive between requests.
 */
using Asp.Versioning;
using AutoMapper;
using Master.Extensions;
using Master.Filters;
using Master.Models.ProjectTemplates.Request;
using Master.Models.ProjectTemplates.Response;
using Master.Services;
using Master.Services.Presentation;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using NuGet.Versioning;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.BusinessLogic.Exceptions.ProjectTemplate;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Master.Shared;

namespace Master.Controllers
{
    /// <summary>
    /// DisableRequestSizeLimit lets template archives of any size reach Create; exceptions escaping
    /// an action are handled by CommonExceptionFilter.
    /// </summary>
    [Authorize]
    [DisableRequestSizeLimit]
    [TypeFilter(typeof(CommonExceptionFilter<ProjectTemplateVersionsController>))]
    public class ProjectTemplateVersionsController : AbstractTabulatorController, IPresentationController
    {
        /// <summary>
        /// Handles listing versions, uploading new ones and switching the active version.
        /// </summary>
        private readonly IProjectTemplateListService _projectTemplateListService;
        /// <summary>
        /// Reads templates and versions, fetches stored archives, and updates or deletes single
        /// versions.
        /// </summary>
        private readonly IProjectTemplateService _templatesService;
        private readonly IEvvivioProjectService _evvivioProjectService;
        /// <summary>
        /// Sniffs the uploaded stream to find its archive type and the file type recorded for the
        /// version.
        /// </summary>
        private readonly IZipService _zipService;
        private readonly ILogger<ProjectTemplateVersionsController> _logger;
        /// <summary>
        /// Used as the audit resource prefix, so entries are logged under names such as
        /// "ProjectTemplates/ActiveVersion".
        /// </summary>
        protected override Sections Section => Sections.ProjectTemplates;

        public ProjectTemplateVersionsController(
            IStringLocalizer<ProjectTemplateVersionsController> localizer,
            IStringLocalizer<SharedResource> sharedLocalizer,
            IProjectTemplateListService projectTemplateListService,
            IProjectTemplateService templatesService,
            IEvvivioProjectService evvivioProjectService,
            IZipService  zipService,
            ILogger<ProjectTemplateVersionsController> logger,
            IAuditService auditService,
            ISettingsService settingsService,
            IMasterUser user,
            IMapper mapper,
            IAccessGroupsService groupsService,
            IAuthorizationService authorizationService)
            : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, groupsService, authorizationService)
        {
            _projectTemplateListService = projectTemplateListService;
            _templatesService = templatesService;
            _evvivioProjectService = evvivioProjectService;
            _zipService = zipService;
            _logger = logger;
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateView)]
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("{controller}/{templateId:int:min(1)}")]
        public async Task<IActionResult> Index(int templateId)
        {
            // The view is audited before the template lookup, so a request for a missing template
            // is still recorded.
            await AddAuditRecord(LoggableAction.View);
            var template = await _templatesService.GetByIdAsync(templateId);
            if (template == null)
            {
                return NotFound();
            }
            // The page starts with an empty row set; the rows themselves are served by List.
            var viewModel = PrepareVM(new List<ProjectTemplateVersionViewModelTable>().AsQueryable());
            ViewBag.TemplateId = templateId;
            ViewBag.TemplateName = template.Name;
            // Null when the template has no active version, so the view then marks no row as
            // active.
            ViewBag.ActiveVersionId = template.ActiveVersion?.Id;
            // Both flags are worked out against the template's access group, so the page can grey
            // out controls the user may not use.
            ViewBag.IsUpdateDisabled = await IsDisableEditViewModelAsync(template.AccessGroupId, PermissionEnum.ProjectTemplateUpdate);
			ViewBag.IsCreateVersionDisabled = await IsDisableEditViewModelAsync(template.AccessGroupId, PermissionEnum.ProjectTemplateCreateVersions);

			return View(viewModel);
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateView)]
        [HttpPost]
        public async Task<ProjectTemplateVersionListResponse> List(ProjectTemplateVersionListRequest request, long templateId)
        {
            // The template id from the request overrides any TemplateId in the posted filters,
            // which keeps the listing limited to that template.
            request.FiltersSet.TemplateId = templateId;
            var list = await _projectTemplateListService.ListVersionsAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);
            // Size from the request is passed through unchanged with the page of results.
            return new ProjectTemplateVersionListResponse(list, request.Size);
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateCreateVersions)]
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("{controller}/Create/{templateId:int:min(1)}")]
        public async Task<IActionResult> Create(int templateId)
        {
            // The version found here is the base for the suggested number; the POST action refuses
            // any number not above it.
            var templateVersion = await _templatesService.FindVersionAsync(templateId);
            if (templateVersion == null)
            {
                return NotFound();
            }
            // Authorization is checked only once the template is known to exist; an unknown id
            // yields 404 rather than an authorization error.
            await ThrowExceptionIfAuthorizationIsfailed(templateVersion.ProjectTemplate, PermissionEnum.ProjectTemplateCreateVersions);
            var version = NuGetVersion.Parse(templateVersion.Version);
            // Suggests the next minor release with patch reset: from 1.4.2 the form is prefilled
            // with 1.5.0.
            var newVersion = new NuGetVersion(version.Major, version.Minor + 1, 0);

            var model = new ProjectTemplateVersionViewModelIndex()
            {
                TemplateId = templateId,
                Version = newVersion.ToString()
            };
            // Passed as an int so the view can branch on the template type.
            ViewData["TemplateType"] = (int)templateVersion.ProjectTemplate.TemplateType;
            return View(model);
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateCreateVersions)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(ProjectTemplateVersionViewModelIndex inputVersion)
        {
            var template = await _templatesService.GetByIdAsync(inputVersion.TemplateId);
            await ThrowExceptionIfAuthorizationIsfailed(template, PermissionEnum.ProjectTemplateCreateVersions);

            // When parsing fails, newVersion stays null, which also triggers the "must be higher"
            // error below, so the user can see two messages at once.
            if (!inputVersion.Version.TryParseNormalizeVersion(out var newVersion))
            {
                ModelState.AddModelError(string.Empty, Localizer["VersionValidationError"]);
            }

            var highestTemplateVersion = await _templatesService.FindVersionAsync(inputVersion.TemplateId);
            // A new version must be strictly greater: with 1.5.0 stored, 1.5.0 is rejected and
            // 1.5.1 is accepted. A template without versions also fails here.
            if (highestTemplateVersion == null || newVersion == null || newVersion <= NuGetVersion.Parse(highestTemplateVersion.Version))
            {
                ModelState.AddModelError(string.Empty, Localizer["NewVersionMustBeHigherError"]);
            }
            
            if (inputVersion.FormFile == null)
            {
                ModelState.AddModelError(string.Empty, Localizer["FileIsNotSpecifiedError"]);
                // Returns straight away, so no file is read and none of the later steps run.
                return View(inputVersion);
            }

            // The using block disposes the receiver and its stream, so the upload is awaited
            // inside it.
            using (var fileReceiver = new FileReceiver(inputVersion.FormFile))
            {
                // On failure, fileReceiver.Error holds a resource key that is shown as a localized
                // message.
                if (!fileReceiver.TryGetStream())
                {
                    ModelState.AddModelError(string.Empty, Localizer[fileReceiver.Error]);
                }
                
                if (ModelState.IsValid)
                {
                    // The mapped model gets the open upload stream, the detected file type and the
                    // normalized version string.
                    var templateVersionModel = Mapper.Map<ProjectTemplateVersionModel>(inputVersion);
                    templateVersionModel.FileStream = fileReceiver.Stream;
                    
                    var archiveType = _zipService.GetArchiveType(fileReceiver.Stream);
                    templateVersionModel.FileType = _zipService.GetFileType(archiveType);
                    templateVersionModel.Version = newVersion.ToNormalizedString();
                    
                    // GetArchiveType has read from the stream, so it is rewound before the
                    // dependency scan reads it again.
                    fileReceiver.Stream.Position = 0;
                    // Unknown archives skip the dependency scan and are stored with
                    // HasDependencies false.
                    templateVersionModel.HasDependencies = archiveType != ArchiveType.Unknown && await _evvivioProjectService.HasDependenciesAsync(fileReceiver.Stream, archiveType);
                    // FileStream is the same stream as fileReceiver.Stream, so it is rewound again
                    // so that UploadVersionAsync reads the whole file.
                    templateVersionModel.FileStream.Position = 0;

                    var newTemplateVersion = await _projectTemplateListService.UploadVersionAsync(templateVersionModel);
                    // highestTemplateVersion is non-null here because a null value would have made
                    // ModelState invalid.
                    await AddAuditRecord(LoggableAction.Create, $"{Section}/ActiveVersion", newTemplateVersion.Id,
                        $"New version \"{newTemplateVersion.Version}\" has been created for template \"{highestTemplateVersion.ProjectTemplate.Name}\"",
                        $"Template: \"{highestTemplateVersion.ProjectTemplate.Name}\", version: \"{newTemplateVersion.Version}\"");
                    
                    return RedirectToAction(nameof(Index), new {templateId = inputVersion.TemplateId});
                }

                // Failed attempts are audited as well, with the model-state errors and the version
                // the user typed.
                await AddAuditRecord(LoggableAction.Create, inputVersion.TemplateId.ToString(), GetModelStateErrors(), inputVersion.Version);
                // TemplateType is only restored when a version exists to read it from.
                if (highestTemplateVersion != null)
                {
                    ViewData["TemplateType"] = (int)highestTemplateVersion.ProjectTemplate.TemplateType;
                }
                return View(inputVersion);
            }
            
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateViewVersions)]
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("{controller}/Edit/{id:int:min(1)}")]
        public async Task<IActionResult> Edit(int id)
        {
            var templateVersion = await _templatesService.GetVersionAsync(id);
            if (templateVersion == null)
            {
                return NotFound();
            }
            await ThrowExceptionIfAuthorizationIsfailed(templateVersion.ProjectTemplate, PermissionEnum.ProjectTemplateViewVersions);
            // The disabled flag is computed for the update permission, so a user who may only view
            // versions gets a read-only form.
            ViewBag.IsDisabled = await IsDisableEditViewModelAsync(templateVersion.ProjectTemplate.AccessGroupId, PermissionEnum.ProjectTemplateUpdateVersions);

            // Templates of Unknown type are not opened as archives; the single stored file name is
            // listed instead.
            if (templateVersion.ProjectTemplate.TemplateType == ProjectTemplateType.Unknown)
            {
                ViewBag.FileNames = new SelectList(new[] { templateVersion.FileName });
            }
            else
            {
                // The archive is fetched by template id and version string and listed using the
                // stored file type.
                var archive = await _templatesService.GetFileAsync(templateVersion.ProjectTemplateId, templateVersion.Version);
                var type = templateVersion.FileType;
                ViewBag.FileNames = new SelectList(new ZipArchiveReader(archive, type).GetEntries());
            }

            string templateName = templateVersion.ProjectTemplate.Name;
            await AddAuditRecord(LoggableAction.View, $"{Section}/ActiveVersion", templateVersion.Id,$"Version \"{templateVersion.Version}\" of template \"{templateName}\" was read", 
                $"Template: \"{templateName}\", version: \"{templateVersion.Version}\"");
            var viewModel = Mapper.Map<ProjectTemplateVersionViewModelEdit>(templateVersion);
            return View(viewModel);
        }


        [PermissionAuthorize(PermissionEnum.ProjectTemplateUpdateVersions)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(ProjectTemplateVersionViewModelEdit templateVersionInput)
        {
            var template = await _templatesService.GetByIdAsync(templateVersionInput.TemplateId);
            await ThrowExceptionIfAuthorizationIsfailed(template, PermissionEnum.ProjectTemplateUpdateVersions);
            
			// Mapped before validation because the failure audit below needs the version id,
			// template name and version.
			var versionModel = Mapper.Map<ProjectTemplateVersionModel>(templateVersionInput);

			if (ModelState.IsValid)
            {
                var updatedVersion = await _templatesService.UpdateVersionAsync(versionModel);
                await AddAuditRecord(LoggableAction.Edit, updatedVersion.Id,
			        $"Template version was edited successfully", 
			        $"{updatedVersion.ProjectTemplate.Name} v {updatedVersion.Version}");
            
                // Redirects to the version list of the template that owns the updated version.
                return RedirectToAction(nameof(Index), new { templateId = updatedVersion.ProjectTemplate.Id });
            }
			
            // On failure, the file list and the disabled flag are rebuilt as in the GET action.
            await AddAuditRecord(LoggableAction.Edit, versionModel.Id, GetModelStateErrors(), $"{versionModel.TemplateName} v {versionModel.Version}");
            var templateVersion = await _templatesService.GetVersionAsync((int)versionModel.Id);
			ViewBag.IsDisabled = await IsDisableEditViewModelAsync(versionModel.AccessGroupId, PermissionEnum.ProjectTemplateUpdateVersions);
            if (templateVersion.ProjectTemplate.TemplateType == ProjectTemplateType.Unknown)
            {
                ViewBag.FileNames = new SelectList(new[] { templateVersion.FileName });
            }
            else
            {
                // Here the archive is located from the posted template id and version.
                var archive = await _templatesService.GetFileAsync(versionModel.TemplateId, versionModel.Version);
                var type = templateVersion.FileType;
                ViewBag.FileNames = new SelectList(new ZipArchiveReader(archive, type).GetEntries());
            }
            
            return View(templateVersionInput);
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateDeleteVersions)]
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("{controller}/Delete/{id:int:min(1)}")]
        public async Task<IActionResult> Delete(int id, string? message = null)
        {
            var templateVersion = await _templatesService.GetVersionAsync(id);
            if (templateVersion == null)
            {
                return NotFound();
            }
            // Authorization is checked before the template lookup.
            await ThrowExceptionIfAuthorizationIsfailed(templateVersion.ProjectTemplate, PermissionEnum.ProjectTemplateDeleteVersions);
            
            var template = await _templatesService.GetByIdAsync(templateVersion.ProjectTemplateId);
            
            // The active version cannot be deleted, and the confirmation page is refused with
            // Forbid.
            if (template.ActiveVersion?.Id == templateVersion.Id)
            {
                return Forbid();
            }

            // Set when DeleteConfirmed redirects back here after a failed delete.
            if (!string.IsNullOrEmpty(message))
            {
                ViewBag.ErrorMessage = message;
            }

            var viewModel = Mapper.Map<ProjectTemplateVersionViewModelDelete>(templateVersion);
            return View(viewModel);
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateDeleteVersions)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteConfirmed(int id)
        {
            try
            {
                var templateVersionForAuthorize = await _templatesService.GetVersionAsync(id);
                await ThrowExceptionIfAuthorizationIsfailed(templateVersionForAuthorize.ProjectTemplate, PermissionEnum.ProjectTemplateDeleteVersions);
                // Returns the owning template, whose id is used to return to its version list.
                var template = await _templatesService.DeleteVersionByIdAsync(id);
                return RedirectToAction(nameof(Index), new {templateId = template.Id});
            }
            catch (ReferencesFoundException ex)
            {
                _logger.LogError(ex, "");
                return RedirectToAction(nameof(Delete), new { id, message = Localizer["ProjectTemplateVersionUsedMessage"] });
            }
            catch(ActiveTemplateVersionDeleteException ex)
            {
                _logger.LogError(ex, "");
                // The exception carries the template id, so the user goes back to that template's
                // version list.
                return RedirectToAction(nameof(Index), new { templateId = ex.TemplateId });
            }
            catch (NotAuthorizedException)
            {
                throw;
            }
            catch (Exception)
            {
                // Any other failure is not logged and returns to the confirmation page with a
                // generic localized message.
                return RedirectToAction(nameof(Delete), new { id, message = Localizer["DeleteProjectTemplateVersion"] });
            }
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateViewVersions)]
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet]
        [ActionName("Download")]
        public async Task<IActionResult> Download(int id)
        {
            var version = await _templatesService.GetVersionAsync(id);
            if (version == null)
            {
                return NotFound();
            }
            await ThrowExceptionIfAuthorizationIsfailed(version.ProjectTemplate, PermissionEnum.ProjectTemplateViewVersions);
			// The download is audited before the file is fetched.
			await AddAuditRecord(LoggableAction.DownloadFile, id, $"Template version was downloaded successfully", 
				$"{version.ProjectTemplate.Name} v {version.Version}");
            var file = await _templatesService.GetFileAsync(version.ProjectTemplateId, version.Version);
            
            // Sent as a generic binary download under the version's DownloadFileName.
            return File(file, "application/octet-stream",  version.DownloadFileName );
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateUpdateVersions)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> SetActiveVersion(long templateId, long selectedActiveVersionId)
        {
            var template = await _templatesService.GetByIdAsync(templateId);
            // Apart from the version-update permission required by the attribute, the template
            // itself is checked against ProjectTemplateUpdate.
            await ThrowExceptionIfAuthorizationIsfailed(template, PermissionEnum.ProjectTemplateUpdate);
            await _projectTemplateListService.SetActiveVersionAsync(templateId, selectedActiveVersionId);
            // Returns an empty 200 response rather than a redirect or view.
            return Ok();
        }
    }
}
