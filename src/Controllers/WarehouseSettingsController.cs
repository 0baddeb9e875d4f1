/*
 * MVC controller for warehouse settings records: it lists them for a grid, creates, edits and
 * deletes them, tests a record's warehouse connection, and reports whether a directory holds
 * files. The create and edit actions first check whether credential info is up to date. If it is
 * not, they add a model-level error, which is enough to block the save. On success, view models
 * are mapped with AutoMapper to provider models and passed to IWarehouseSettingsProvider. An audit
 * record keyed by the affected record's Id is then written. The only state is the injected
 * services and the per-request ModelState.
 */
using AutoMapper;
using FluentValidation;
using FluentValidation.Results;
using Master.Models.Warehouse;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.BusinessLogic.Warehouse;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user; each action also carries its own
    /// PermissionAuthorize attribute with a specific permission.
    /// </summary>
    [Authorize]
    public class WarehouseSettingsController : AbstractTabulatorController
    {
        private readonly ILogger<WarehouseSettingsController> _logger;
        private readonly IWarehouseSettingsProvider _settingsProvider;
        private readonly IWarehouseConnectionFactory _warehouseConnectionFactory;
        private readonly ICredentialManager _credentialManager;
        private readonly IValidator<WarehouseSettingViewModelCreate> _createValidator;

        protected override Sections Section => Sections.WarehouseSettings;

        public WarehouseSettingsController(
            IStringLocalizer<WarehouseSettingsController> localizer,
            ILogger<WarehouseSettingsController> logger,
            IMapper mapper,
            IWarehouseSettingsProvider settingsProvider,
            IWarehouseConnectionFactory warehouseConnectionFactory,
            ICredentialManager credentialManager,
            IValidator<WarehouseSettingViewModelCreate> createValidator,
            IAuditService auditService,
            ISettingsService settingsService,
            IMasterUser user,
            IAccessGroupsService accessGroupsService,
            IStringLocalizer<Master.Shared.SharedResource> sharedLocalizer)
            : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
        {
            _logger = logger;
            _settingsProvider = settingsProvider;
            _warehouseConnectionFactory = warehouseConnectionFactory;
            _credentialManager = credentialManager;
            _createValidator = createValidator;
        }


        [PermissionAuthorize(PermissionEnum.WarehouseSettings)]
        public async Task<IActionResult> Index()
        {
            // The Load audit entry is written on every visit to the page, before the view is
            // built.
            await AddAuditRecord(LoggableAction.Load);

            // The grid model is built from an empty queryable, so the page starts with no rows;
            // the rows are fetched separately through the List action.
            var viewModel = PrepareVM(new List<WarehouseSettingsViewModelListItem>().AsQueryable());
            return View(viewModel);
        }

        [PermissionAuthorize(PermissionEnum.WarehouseSettings)]
        [HttpPost]
        public async Task<SettingsListResponse> List(SettingsListRequest request)
        {
            // The client's time zone offset is read from the request settings and passed to the
            // provider together with the filters, sorters and the Skip/Take paging window.
            var timezoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;
            var settings = await _settingsProvider.List(
                request.FiltersSet,
                request.Sorters,
                timezoneOffset,
                request.Skip,
                request.Take);

            // The provider's Total is returned with the requested page size, so the grid can work
            // out its page count even though only one page of items is sent.
            return new SettingsListResponse(
                settings.Items,
                settings.Total,
                request.Size,
                false);
        }

        [PermissionAuthorize(PermissionEnum.WarehouseSettingAdd)]
        [HttpGet]
        public async Task<IActionResult> Create()
        {
            // On the GET, stale credentials only put a message on the form; the empty form is
            // still shown.
            bool credentialsIsUpToDate = await _credentialManager.CredentialInfoIsUpToDate();
            if (!credentialsIsUpToDate)
            {
                ModelState.AddModelError(string.Empty, Localizer["CredentialInfoIsNotUpToDate"]);
            }

            return View(new WarehouseSettingViewModelCreate());
        }

        [PermissionAuthorize(PermissionEnum.WarehouseSettingAdd)]
        [HttpPost]
        public async Task<IActionResult> Create(WarehouseSettingViewModelCreate model)
        {
            // On the POST, this error makes ModelState invalid, so the record is not saved even if
            // the validator below passes.
            bool credentialsIsUpToDate = await _credentialManager.CredentialInfoIsUpToDate();
            if (!credentialsIsUpToDate)
            {
                ModelState.AddModelError(string.Empty, Localizer["CredentialInfoIsNotUpToDate"]);
            }

            // The FluentValidation validator runs explicitly here. Its errors are copied into
            // ModelState under their property names, so they appear beside the matching fields.
            // The single IsValid check below then covers both the validator errors and the
            // credential error.
            ValidationResult validationResult = await _createValidator.ValidateAsync(model);
            if (!validationResult.IsValid)
            {
                validationResult.Errors.ForEach(p =>
                    {
                        ModelState.AddModelError(p.PropertyName, p.ErrorMessage);
                    });
            }

            if (ModelState.IsValid)
            {
                var create = Mapper.Map<WarehouseSettingsModel>(model);
                // The provider returns the created record, and its Id is the one written to the
                // Add audit entry.
                var warehouseSetting = await _settingsProvider.CreateAsync(create);
                await AddAuditRecord(LoggableAction.Add, changedObjectId: warehouseSetting.Id);

                // After a successful save the browser is redirected to the list, so a refresh does
                // not resubmit the form.
                return RedirectToAction(nameof(Index));
            }

            return View(model);
        }

        [PermissionAuthorize(PermissionEnum.WarehouseSettingModify)]
        [HttpGet]
        public async Task<IActionResult> Edit(int id)
        {
            try
            {
                // Edit GET is guarded by the Modify permission, the same as the POST.
                bool credentialsIsUpToDate = await _credentialManager.CredentialInfoIsUpToDate();
                if (!credentialsIsUpToDate)
                {
                    ModelState.AddModelError(string.Empty, Localizer["CredentialInfoIsNotUpToDate"]);
                }

                // A missing record can come back as null or raise ItemNotFoundException; both
                // cases return 404.
                var warehouseSetting = await _settingsProvider.GetById(id);
                if (warehouseSetting == null)
                {
                    return NotFound();
                }

                WarehouseSettingViewModelEdit model = Mapper.Map<WarehouseSettingViewModelEdit>(warehouseSetting);

                return View(model);
            }
            catch (ItemNotFoundException)
            {
                return NotFound();
            }
        }

        [PermissionAuthorize(PermissionEnum.WarehouseSettingModify)]
        [HttpPost]
        public async Task<IActionResult> Edit(WarehouseSettingViewModelEdit model)
        {
            // Here only the credential check and model binding add to ModelState; no
            // FluentValidation validator runs on edit.
            bool credentialsIsUpToDate = await _credentialManager.CredentialInfoIsUpToDate();
            if (!credentialsIsUpToDate)
            {
                ModelState.AddModelError(string.Empty, Localizer["CredentialInfoIsNotUpToDate"]);
            }

            if (ModelState.IsValid)
            {
                var update = Mapper.Map<WarehouseSettingsModelEdit>(model);
                // The audit entry uses the Id of the updated record that the provider returns.
                var warehouseSetting = await _settingsProvider.UpdateAsync(update);
                await AddAuditRecord(LoggableAction.Modify, changedObjectId: warehouseSetting.Id);

                return RedirectToAction("Index");
            }

            // When the save is rejected, the stored record is reloaded and its Name and Type
            // replace the posted values. The redisplayed form therefore shows the persisted values
            // for those two fields.
            var airportOld = await _settingsProvider.GetById(model.Id);
            model.Name = airportOld.Name;
            model.Type = airportOld.Type;

            return View(model);
        }

        [PermissionAuthorize(PermissionEnum.WarehouseSettingDelete)]
        [HttpGet]
        public async Task<IActionResult> Delete(int id)
        {
            // The confirmation page is built from the stored record; a null result returns 404.
            var warehouse = await _settingsProvider.GetById(id);
            if (warehouse == null)
            {
                return NotFound();
            }

            var model = Mapper.Map<WarehouseSettingViewModelDelete>(warehouse);

            return View(model);
        }

        [PermissionAuthorize(PermissionEnum.WarehouseSettingDelete)]
        [HttpPost]
        public async Task<IActionResult> Delete(WarehouseSettingViewModelDelete model)
        {
            try
            {
                // The audit entry is written only after DeleteAsync returns without throwing.
                await _settingsProvider.DeleteAsync(model.Id);
                await AddAuditRecord(LoggableAction.Delete, changedObjectId: model.Id);

                return RedirectToAction("Index");
            }
            catch (ReferenceDeletionException ex)
            {
                // ReferenceDeletionException's message is shown on the confirmation page. The
                // failed attempt is still audited under Delete, with that message and the record's
                // name. Any other exception type is not caught here.
                ModelState.AddModelError(string.Empty, ex.Message);
                await AddAuditRecord(LoggableAction.Delete, model.Id, ex.Message, model.Name);
            }

            // This is reached only after a caught ReferenceDeletionException, so the confirmation
            // view is shown again with the error.
            return View(model);
        }

        [PermissionAuthorize(PermissionEnum.WarehouseSettings)]
        [HttpGet]
        public async Task<JsonResult> CheckConnection(int id)
        {
            try
            {
                // The record's Type and Configuration select the connection. The using declaration
                // disposes the holder when the method exits, whether it returns or throws.
                var warehouse = await _settingsProvider.GetById(id);

                using WarehouseConnectionHolderBase<RpaProjectVersion> connectionHolder =
                    await _warehouseConnectionFactory.GetConnectionAsync<RpaProjectVersion>(warehouse.Type, warehouse.Configuration);

                // EnsureConnected's bool is returned as JSON. Any exception along the way is
                // logged and turned into false, so the caller only ever gets true or false.
                connectionHolder.Connect();
                bool testResult = connectionHolder.EnsureConnected();
                return Json(testResult);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
                return Json(false);
            }
        }

        [PermissionAuthorize(PermissionEnum.WarehouseSettingAdd)]
        [HttpPost]
        public IActionResult ExistFileInDirectoryPath(WarehouseSettingViewModelCreate model)
        {
            // A path that does not exist gives 400. Otherwise the result is true if any file
            // exists anywhere in the directory tree, and false if the tree holds no files.
            if (!Directory.Exists(model.Path))
            {
                return BadRequest();
            }

            // EnumerateFiles is lazy, so Any stops at the first file found instead of walking the
            // whole tree.
            var files = Directory.EnumerateFiles(model.Path, "*", SearchOption.AllDirectories);
            if (files.Any())
            {
                return Ok(true);
            }

            return Ok(false);
        }
    }
}
