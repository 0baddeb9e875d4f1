/*
 * Serves the project template pages: a filterable table, CSV export, creation from an uploaded
 * archive, editing, deletion and file download. The table page is rendered empty, and its rows
 * come from List, which pages through IProjectTemplateListService. CSV export pulls records from
 * the same service and writes them straight to the response. Create checks the upload and the
 * version, finds the archive type, scans the archive for dependencies and then saves it; the
 * stream is rewound between these steps. Audit records, localizers, the current user and the
 * mapper come from the base class.
 */
using AutoMapper;
using Master.Extensions;
using Master.Filters;
using Master.Models.ProjectTemplates.Request;
using Master.Models.ProjectTemplates.Response;
using Master.Services;
using Master.Shared;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using NuGet.Versioning;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.BusinessLogic.Exceptions.ProjectTemplate;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Master.Controllers
{
    /// <summary>
    /// Request size limits are off for every action so that large template archives can be
    /// uploaded. Exceptions that escape an action go through the typed exception filter.
    /// </summary>
    [Authorize]
    [DisableRequestSizeLimit]
    [TypeFilter(typeof(CommonExceptionFilter<ProjectTemplatesController>))]
    public class ProjectTemplatesController : AbstractTabulatorController
    {
        private readonly IProjectTemplateService _templatesService;
        private readonly IEvvivioProjectService _evvivioProjectService;
        private readonly ILogger<ProjectTemplatesController> _logger;
        private readonly IZipService _zipService;
        private readonly IProjectTemplateListService _projectTemplateListService;
        private readonly IAccessGroupsService _accessGroupsService;

        protected override Sections Section => Sections.ProjectTemplate;
        protected override string ControllerName => "ProjectTemplates";

        /// <summary>
        /// Expression-bodied, so the list is rebuilt on every read. The Name entry loads every
        /// template synchronously each time to fill its suggestions.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields =>
        [
            new FilterTypeDescription
            {
                // Display names are localizer keys; FullName and TypeName stay in fixed invariant
                // form.
                DisplayName = Localizer["Name"],
                FullName = "Name",
                TypeName = "String",
                EnumNames = _templatesService.GetAllAsync().ConfigureAwait(false).GetAwaiter().GetResult().Select(s => s.Name).ToArray()
            },
            new FilterTypeDescription
            {
                DisplayName = Localizer["Description"],
                FullName = "Description",
                TypeName = "String"
            },
            new FilterTypeDescription
            {
                DisplayName = Localizer["TemplateType"],
                FullName = "TemplateType",
                TypeName = "Enum",
                EnumNames = Enum.GetNames(typeof(ProjectTemplateType))
            },
            new FilterTypeDescription
            {
                DisplayName = Localizer["Author"],
                FullName = "Author",
                TypeName = "String"
            },
            new FilterTypeDescription
            {
                DisplayName = Localizer["ActiveVersion"]
            },
            new FilterTypeDescription
            {
                DisplayName = Localizer["AccessGroup"],
                FullName = "AccessGroup",
                TypeName = "String"
            }
        ];

        /// <summary>
        /// Most dependencies are passed to the base controller; only the ones this class uses
        /// directly are kept in fields.
        /// </summary>
        public ProjectTemplatesController(IAuditService auditService, IStringLocalizer<ProjectTemplatesController> localizer,
            IStringLocalizer<SharedResource> sharedLocalizer, IProjectTemplateService templatesService,
            IEvvivioProjectService evvivioProjectService,
            IAccessGroupsService groupsService,
            ISettingsService settingsService,
            ILogger<ProjectTemplatesController> logger, 
            IMapper mapper, 
            IZipService zipService,
            IMasterUser user,
            IProjectTemplateListService projectTemplateListService,
            IAuthorizationService authorizationService
            ) : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, groupsService, authorizationService)
        {
            _templatesService = templatesService;
            _evvivioProjectService = evvivioProjectService;
            // The same access groups service is also given to the base class; this field is used
            // only to look up group names in Delete.
            _accessGroupsService = groupsService;
            _logger = logger;
            _zipService = zipService;
            _projectTemplateListService = projectTemplateListService;
            // Registers the code page encodings for the whole process so that Encoding.GetEncoding
            // can resolve legacy code pages. It runs on each controller construction.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// filterSetId is accepted but not used here.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ProjectTemplateRead)]
        public async Task<IActionResult> Index(int filterSetId = 0)
        {
            await AddAuditRecord(LoggableAction.Read);

            var templateVMs = new List<ProjectTemplateViewModelTable>();

            // The view model is built from an empty list, so this request loads no template rows.
            var vm = PrepareVM(templateVMs.AsQueryable());
            return View(vm);
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateRead)]
        [HttpPost]
        public async Task<ProjectTemplateListResponse> List(ProjectTemplateListRequest request)
        {
            // Skip and Take do the paging; Size is passed only to the response constructor.
            var result = await _projectTemplateListService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);
            return new ProjectTemplateListResponse(result, request.Size);
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateRead)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(ProjectTemplateListRequest request, CancellationToken cancellationToken)
        {
            // The export is audited before any data is read, so a cancelled or failed export is
            // still recorded.
            await AddAuditRecord(LoggableAction.Read, comment: "Project templates - export to CSV");

            // May be null; it is passed unchanged to the streaming helper.
            int? effectiveLimit = await GetEffectiveCsvExportLimitAsync();

            // The headers must be set before the helper starts writing the body, because they
            // cannot change once the response has started.
            Response.Headers.Append("Content-Disposition", "attachment; filename=project_templates.csv");
            Response.Headers.Append("Content-Type", "text/csv");

            var data = _projectTemplateListService.StreamAsync(request.FiltersSet, request.Sorters);
            // The selectors give the CSV columns in this order: name, description, type, author,
            // active version, access group, created, modified. Removing line endings keeps each
            // template on one CSV line, so "a\r\nb" becomes "ab". The version column reads "1.2.0"
            // when it has no creation date, or "1.2.0" followed by the date as dd.MM.yy in
            // parentheses. Dates use the current culture's ToString, and a null ModifiedOn becomes
            // an empty cell.
            await StreamCsvResponseAsync(
                data,
                cancellationToken,
                effectiveLimit,
                p => p.Name,
                p => p.Description?.ReplaceLineEndings("") ?? string.Empty,
                p => p.ProjectTemplateType.ToString(),
                p => p.Author,
                p => p.ActualVersion.ActualVersion + (p.ActualVersion.ActualVersionCreationDate == null ? "" : $" ({p.ActualVersion.ActualVersionCreationDate.Value:dd.MM.yy})"),
                p => (p.AccessGroup != null) ? p.AccessGroup.Name : string.Empty,
                p => p.CreatedOn.ToString(),
                p => (p.ModifiedOn == null) ? "" : (p.ModifiedOn.Value).ToString());

            // Return empty result to avoid MVC view rendering - response is already written
            return new EmptyResult();
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateCreate)]
        public async Task<IActionResult> Create()
        {
            // The form starts at version 1.0.0 and lists only the access groups the user may
            // choose.
            var templateInput = new ProjectTemplateViewModelCreate()
            {
                AccessGroupsList = await GetAvailableAccessGroupsAsync(),
                Version = "1.0.0"
            };
            ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.ProjectTemplateCreate);
            return View(templateInput);
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateCreate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(ProjectTemplateViewModelCreate templateInput)
        {
            // Maintenance mode only adds a model error and does not return. The upload and version
            // checks still run, so the user sees every error at once, and the invalid ModelState
            // blocks the save.
            var maitenanceMode = await _settingsService.GetMaintenanceModeAsync();
            if (maitenanceMode.IsMaintenanceModeActivated())
            {
                ModelState.AddModelError(string.Empty, Localizer["MaintenanceModeEnabled"]);
            }

            // Wraps the uploaded file. The finally block disposes it on every path, including
            // after the redirect.
            var fileReceiver = new FileReceiver(templateInput.TemplateRepository);


            try
            {
                if (!fileReceiver.TryGetStream())
                {
                    // fileReceiver.Error is used as a localizer key, not as display text.
                    ModelState.AddModelError(string.Empty, Localizer[fileReceiver.Error]);
                }

                // version is only reliable when parsing succeeds; the save later depends on that.
                if (!templateInput.Version.TryParseNormalizeVersion(out var version))
                {
                    ModelState.AddModelError(string.Empty, Localizer["VersionValidationError"]);
                }

                // The check covers data-annotation errors and every error added above.
                if (ModelState.IsValid)
                {
                    var templateModel = Mapper.Map<ProjectTemplateVersionModel>(templateInput);
                    // FileStream and fileReceiver.Stream are the same object from here on, so
                    // moving one position moves the other.
                    templateModel.FileStream = fileReceiver.Stream;
                    // Archive type detection reads from the stream, which is why the position is
                    // reset to zero before the dependency scan.
                    var archiveType = _zipService.GetArchiveType(fileReceiver.Stream);
                    templateModel.FileType = _zipService.GetFileType(archiveType);
                    fileReceiver.Stream!.Position = 0;
                    // For an Unknown archive, the && stops early, so no scan runs and
                    // HasDependencies is false.
                    templateModel.HasDependencies = archiveType != ArchiveType.Unknown &&
                                                    await _evvivioProjectService.HasDependenciesAsync(
                                                        fileReceiver.Stream!, archiveType);
                    // The dependency scan may have moved the stream again; CreateAsync must read
                    // the file from its first byte.
                    templateModel.FileStream!.Position = 0;
                    // The null-forgiving operator holds because a valid ModelState means the
                    // version parsed. Storing the normalized form gives every version one text
                    // form.
                    templateModel.Version = version!.ToNormalizedString();

                    var id = await _projectTemplateListService.CreateAsync(templateModel);
                    await AddAuditRecord(LoggableAction.Create, id, "Template was created successfully", templateInput.Name);
                    return RedirectToAction(nameof(Index));
                }

                // The error messages are joined with no separator into a single audit comment.
                StringBuilder sb = new StringBuilder();

                foreach (var modelState in ModelState.Values)
                {
                    foreach (var error in modelState.Errors)
                    {
                        sb.Append(error.ErrorMessage);
                    }
                }

                await AddAuditRecord(LoggableAction.Create, comment: sb.ToString());
                // The flag must be set again because the view is re-rendered with the posted data.
                ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.ProjectTemplateCreate);
                return View(templateInput);
            }
            finally
            {
                fileReceiver?.Dispose();
            }
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateRead)]
        [HttpGet("{controller}/Edit/{id:int:min(1)}")]
        public async Task<IActionResult> Edit(int id)
        {
            var template = await _templatesService.GetByIdAsync(id);
            // Soft-deleted templates are treated the same as missing ones.
            if (template == null || template.IsDeleted)
            {
                return NotFound();
            }

            var result = Mapper.Map<ProjectTemplateViewModelIndex>(template);
            result.AccessGroupsList = await GetAvailableAccessGroupsAsync();
            // Each flag is worked out from the template's access group and a separate permission.
            // A user can therefore be allowed to add versions but not edit the template, or the
            // other way round.
            result.IsUpdateDisabled = await IsDisableEditViewModelAsync(template.AccessGroupId, PermissionEnum.ProjectTemplateUpdate);
            result.IsCreateVersionDisabled = await IsDisableEditViewModelAsync(template.AccessGroupId, PermissionEnum.ProjectTemplateVersionCreate);
            await AddAuditRecord(LoggableAction.Read, template.Id, $"Template \"{template.Name}\" was read", changedObjectName: template.Name);

            ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.ProjectTemplateUpdate);
            // The view must read this key spelled exactly as written here.
            ViewData["RequestSetings"] = HttpContext.GetRequestSettings();

            return View(result);
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateUpdate)]
        [HttpPost("{controller}/Edit/{id:int:min(1)}")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(int id, ProjectTemplateViewModelIndex templateInput)
        {
            if (ModelState.IsValid)
            {
                try
                {
                    var model = Mapper.Map<ProjectTemplateModelEdit>(templateInput);
                    await _templatesService.UpdateAsync(model);
                    await AddAuditRecord(LoggableAction.Update, id, "Template was edited successfully", templateInput.Name);
                }
                catch (EntityNotFoundException ex)
                {
                    _logger.LogError(ex, "Attempt to edit file has failed");
                    // Returns 404 with the posted model as the body, rather than re-rendering the
                    // form.
                    return NotFound(templateInput);
                }
                catch (ProjectTemplateException ex)
                {
                    _logger.LogError(ex, "Attempt to edit file has failed");
                    // The exception carries the template id, which is used for the audit. The
                    // client gets 409 with the exception message.
                    await AddAuditRecord(LoggableAction.Update, ex.TemplateId.ToString(), ex.Message);
                    return Conflict(ex.Message);
                }

                return RedirectToAction(nameof(Index));
            }

            // Invalid input is audited with the collected model errors, and the form is shown
            // again.
            await AddAuditRecord(LoggableAction.Update, id, GetModelStateErrors(), templateInput.Name);

            ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.ProjectTemplateUpdate);
            ViewData["RequestSetings"] = HttpContext.GetRequestSettings();
            return View(templateInput);
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateDelete)]
        [HttpGet("{controller}/Delete/{id:int:min(1)}")]
        public async Task<IActionResult> Delete(int id, string? message = null)
        {
            var template = await _templatesService.GetByIdAsync(id);
            if (template == null)
            {
                return NotFound();
            }

            // message is filled in when DeleteConfirmed redirects back here after a failed delete.
            if (!string.IsNullOrEmpty(message))
            {
                ViewBag.ErrorMessage = message;
            }

            var model = Mapper.Map<ProjectTemplateViewModelDelete>(template);

            if (template.AccessGroupId != null)
            {
                // The group name is looked up only when the template belongs to a group.
                model.AccessGroupName = (await _accessGroupsService.FindAsync(template.AccessGroupId.Value))!.Name;
            }
            return View(model);
        }

        [PermissionAuthorize(PermissionEnum.ProjectTemplateDelete)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteConfirmed(ProjectTemplateViewModelDelete model)
        {

            try
            {
                // DeleteByIdAsync returns the removed template, which supplies the id and name for
                // the audit.
                var template = await _templatesService.DeleteByIdAsync(model.Id);
                await AddAuditRecord(LoggableAction.Delete, template.Id, "Template was deleted successfully", template.Name);
                return RedirectToAction(nameof(Index));
            }

            catch (ReferencesFoundException ex)
            {
                _logger.LogError(ex, "");
                // The anonymous Id matches the {id} route segment, because route values ignore
                // case. For id 5 the result is /ProjectTemplates/Delete/5 with message in the
                // query string.
                return RedirectToAction(nameof(Delete), new { model.Id, message = Localizer["DeleteTemplate"] });
            }
            catch (NotAuthorizedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Every other failure shows the same localized message as a reference conflict.
                _logger.LogError(ex, "Attempt to delete file has failed");
                return RedirectToAction(nameof(Delete), new { model.Id, message = Localizer["DeleteTemplate"] });
            }
        }


        [ApiExplorerSettings(IgnoreApi = true)]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateRead)]
        [HttpGet]
        [ActionName("Download")]
        public async Task<IActionResult> Download(int id)
        {
            var template = await _templatesService.GetByIdAsync(id);
            if (template == null)
            {
                return NotFound();
            }
            // The audit is written before the file is fetched, so it is recorded even if the fetch
            // fails.
            await AddAuditRecord(LoggableAction.Download, template.Id, "Template was downloaded successfully", template.Name);
            var fileStream = await _templatesService.GetFileAsync(template.Id, template.ActiveVersion.Version);
            // Single needs exactly one version whose id matches ActiveVersionId; otherwise it
            // throws. That version supplies the download file name.
            var fileVersion = template.TemplateVersions.Single(p => p.Id == template.ActiveVersionId);

            // The octet-stream type makes the browser treat the file as plain binary data to save.
            return File(fileStream, "application/octet-stream", fileVersion.DownloadFileName);
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateVersionRead)]
        [HttpGet]
        [ActionName("DownloadVersion")]
        public async Task<IActionResult> DownloadVersion(int id)
        {
            // id here is a version id, not a template id, and the audit records this version id.
            var version = await _templatesService.GetVersionAsync(id);
            if (version == null)
            {
                return NotFound();
            }
            // The audit name combines the template name with the version, for example "Sales v
            // 1.2.0".
            await AddAuditRecord(LoggableAction.Download, id, "Template version was downloaded successfully", version.ProjectTemplate.Name + " v " + version.Version);
            var fileStream = await _templatesService.GetFileAsync(version.ProjectTemplateId, version.Version);

            return File(fileStream, "application/octet-stream", version.DownloadFileName);
        }
    }
}
