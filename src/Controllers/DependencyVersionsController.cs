using FluentValidation;
using Master.Models.Tasks.Request;
using Master.Models.Tasks.Response;
using Master.Services;
using Master.Services.Presentation;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Specifications;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using Master.Shared;
using AutoMapper;

namespace Master.Controllers
{
    /// <summary>
    /// Controller for managing dependency Versions.
    /// </summary>
    [Authorize]
    [DisableRequestSizeLimit]
    public class DependencyVersionsController : AbstractTabulatorController, IPresentationController
    {
        private readonly IDependenciesService _dependenciesService;
        private readonly ILogger<DependencyVersionsController> _logger;
        private readonly IValidator<DependencyVersionModelNew> _validator;
        protected override Sections Section => Sections.Dependencies;

        /// <summary>
        /// Constructs instance of <see cref="DependencyVersionsController"/>.
        /// </summary>
        /// <param name="dependenciesService">Interface of services for managing dependency entity.</param>
        /// <param name="auditService">Interface of services for managing audit.</param>
        /// <param name="settingsService">Interface of services for managing settings entity.</param>
        /// <param name="localizer">Localizer.</param>
        /// <param name="sharedLocalizer">Shared resources localizer.</param>
        /// <param name="logger">ILogger interface.</param>
        /// <param name="validator">Interface of <see cref="IValidator"/>.</param>
        /// <param name="mapper">Interface of <see cref="IMapper"/>.</param>
        /// <param name="user">Interface of IMasterUser.</param>
        /// <param name="accessGroupsService">Service for accessgroups</param>
        public DependencyVersionsController(IDependenciesService dependenciesService,
            IAuditService auditService,
            ISettingsService settingsService,
            IStringLocalizer<SharedResource> localizer,
            IStringLocalizer<SharedResource> sharedLocalizer,
            ILogger<DependencyVersionsController> logger,
            IValidator<DependencyVersionModelNew> validator,
            IMapper mapper,
            IMasterUser user,
            IAccessGroupsService accessGroupsService)
            : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
        {
            _dependenciesService = dependenciesService;
            _logger = logger;
            _validator = validator;
        }

        /// <summary>
        /// Controller action for Index page.
        /// </summary>
        /// <param name="dependencyId">Id of the selected dependency.</param>
        /// <returns>Action.</returns>
        [PermissionAuthorize(PermissionEnum.DependencyVersionView)]
        public async Task<IActionResult> Index(int dependencyId)
        {
            // Each visit to the page records a View audit entry before the dependency is loaded.
            await AddAuditRecord(LoggableAction.View);
            var result = await _dependenciesService.GetAsync(dependencyId);

            // The grid starts empty; rows are loaded afterwards through the List action.
            var model = new DependencyVersionsViewModel
            {
                Dependency = Mapper.Map<DependencyViewModel>(result),
                Versions =
                    base.PrepareVM<DependencyVersionListItem>(new List<DependencyVersionListItem>().AsQueryable())
            };

            return View(model);
        }


        /// <summary>
        /// Get list of DependencyVersions.
        /// </summary>
        /// <param name="request">Vue Tabulator request.</param>
        /// <returns>Collection of dependency versions</returns>
        [PermissionAuthorize(PermissionEnum.DependencyVersionView)]
        [HttpPost]
        public async Task<DependencyVersionsListResponse> List(DependencyVersionsListRequest request)
        {
            try
            {
                // Filtering, sorting and paging are all done by the service; the response adds the
                // page size requested.
                var result = await _dependenciesService.VersionsListAsync(
                    request.BaseEntityId,
                    request.FiltersSet,
                    request.Sorters,
                    request.Skip,
                    request.Take);

                return new DependencyVersionsListResponse(result.Items, result.Total, request.Size);
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown unchanged, so the caller still gets the
                // failure.
                _logger.LogError(e.ToString());
                throw;
            }
        }


        /// <summary>
        /// Controller action for create page.
        /// </summary>
        /// <param name="dependencyId">Id of the selected dependency.</param>
        /// <returns>Action.</returns>
        [PermissionAuthorize(PermissionEnum.DependencyVersionsAdd)]
        public async Task<IActionResult> Create(int dependencyId)
        {
            var result = await _dependenciesService.GetAsync(dependencyId);

            var model = new DependencyVersionViewModelCreate
            {
                Dependency = Mapper.Map<DependencyDependencyVersionsViewModel>(result)
            };

            return View(model);
        }

        /// <summary>
        /// Controller action for create page.
        /// </summary>
        /// <param name="model">Model of created dependencyVersion.</param>
        /// <returns>Action.</returns>
        [PermissionAuthorize(PermissionEnum.DependencyVersionsAdd)]
        [HttpPost]
        public async Task<IActionResult> Create(DependencyVersionViewModelCreate model)
        {
            // Only the first uploaded form file is read; a request with no files returns the form
            // with an error. The receiver is disposed when the action returns, so its stream
            // must be fully consumed by the upload below.
            if (Request.Form.Files.Count == 0)
            {
                ModelState.AddModelError(string.Empty, Localizer["FileIsNotSpecifiedError"]);
                return View(model);
            }

            using var file = new FileReceiver(Request.Form.Files[0]);

            var dependency = await _dependenciesService.GetAsync(model.Dependency.Id);

            if (dependency == null)
            {
                return NotFound();
            }

            // File-type settings come from the stored dependency, not from the posted model, so
            // the posted form cannot change which file rules apply.
            var fileSettings = FileTypeSettingsProvider.Get(dependency.FileType);

            var versionModel = Mapper.Map<DependencyVersionModelNew>(model);

            // A rejected file does not return at once; the error is kept so validation still runs
            // and all messages show together.
            if (!file.TryGetStream(fileSettings))
            {
                // The receiver's error text is used as a localization key.
                ModelState.AddModelError(string.Empty, Localizer[file.Error]);
            }

            // Validation runs before the stream is attached, so the validator sees the version
            // model without file content.
            var validationResult = await _validator.ValidateAsync(versionModel);

            if (!validationResult.IsValid)
            {
                foreach (var error in validationResult.Errors)
                {
                    ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
                }
            }

            // This also catches model-binding errors that were present before the file and
            // validator checks.
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            // Reached only when TryGetStream succeeded, because a failure added a model error and
            // returned above, so the stream is set here.
            versionModel.FileStream = file.Stream!;

            try
            {
                await _dependenciesService.UploadVersionAsync(dependency.Id, versionModel);
            }
            catch (UnauthorizedAccessException ex)
            {
                // A storage access failure returns the form with a message instead of an error
                // page; the exception message is passed as a format argument.
                ModelState.AddModelError(string.Empty, Localizer["StorageAccessDenied", ex.Message]);
                return View(model);
            }


            // The audit record is written only after a successful upload, so failed attempts leave
            // no Add entry.
            await AddAuditRecord(LoggableAction.Add);

            // Redirects to the list for the dependency the file was stored under, taken from the
            // loaded entity.
            return RedirectToAction(nameof(Index), new { dependencyId = dependency.Id });
        }

        /// <summary>
        /// Controller action for edit page.
        /// </summary>
        /// <param name="id">ID of edited dependencyVersion.</param>
        /// <returns>Action.</returns>
        [PermissionAuthorize(PermissionEnum.DependencyVersionView)]
        public async Task<IActionResult> Edit(int id)
        {
            try
            {
                // A missing version throws ItemNotFoundException, which is turned into a 404 here.
                var dependencyVersion = await _dependenciesService.GetVersionAsync(id);

                var model = Mapper.Map<DependencyVersionViewModelEdit>(dependencyVersion);

                return View(model);
            }
            catch (ItemNotFoundException)
            {
                return NotFound();
            }
        }

        /// <summary>
        /// Controller action for edit page.
        /// </summary>
        /// <param name="model">Model of edited dependency version.</param>
        /// <returns>Action.</returns>
        [PermissionAuthorize(PermissionEnum.DependencyVersionsEdit)]
        [HttpPost]
        public async Task<IActionResult> Edit(DependencyVersionViewModelEdit model)
        {
            // Only model-binding and attribute checks apply here; the FluentValidation validator
            // used by Create is not run on edits.
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            var dependencyVersions = Mapper.Map<DependencyVersionModelEdit>(model);

            await _dependenciesService.UpdateVersionAsync(dependencyVersions);

            // The redirect target comes from the mapped model, so it follows the dependency id
            // posted with the form.
            return RedirectToAction(nameof(Index), new { dependencyId = dependencyVersions.DependencyId });
        }

        /// <summary>
        /// Controller action for download dependency.
        /// </summary>
        /// <param name="id">ID of downloaded dependency.</param>
        /// <returns>File of the dependency version.</returns>
        [PermissionAuthorize(PermissionEnum.DependencyVersionView)]
        public async Task<IActionResult> Download(int id)
        {
            var dependencyVersion = await _dependenciesService.GetVersionAsync(id);
            var fileSettings = FileTypeSettingsProvider.Get(dependencyVersion.Dependency.FileType);

            var fileName = fileSettings.GetFileName(dependencyVersion);

            // The audit entry is written before the file is fetched, so it is recorded even when
            // the storage read below fails.
            await AddAuditRecord(LoggableAction.Download, id, "Dependency was downloaded successfully");

            Stream content;
            try
            {
                content = await _dependenciesService.GetFileAsync(dependencyVersion);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Storage access errors become a 403 with a localized message instead of an
                // unhandled exception.
                return StatusCode(StatusCodes.Status403Forbidden, Localizer["StorageAccessDenied", ex.Message].Value);
            }
            // The file name and content type both come from the settings of the dependency's file
            // type.
            return File(content, fileSettings.ContentType, fileName);
        }
    }
}
