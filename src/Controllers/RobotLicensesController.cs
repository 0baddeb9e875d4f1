/*
 * Manages robot licenses in an MVC controller: listing and counting through the robot service, CSV
 * export, adding licenses from one uploaded license file or from a zip of them, and editing and
 * deleting stored licenses. Every piece of uploaded license text goes through TryGetRobotLicense,
 * which checks it with the competitive license manager and rejects license UIDs already stored.
 * Each accepted license becomes a RobotLicenseModel, gets its name and access group through
 * Update, and is saved by the robot license service. Most changing actions, and many failures,
 * write an audit record. The constructor registers code page encodings, which the zip upload
 * depends on.
 */
using System.Text.Json;
using AutoMapper;
using Master.Filters;
using Master.Models.InputModels;
using Master.Models.Tasks.Request;
using Master.Models.Tasks.Response;
using Master.Services.Presentation;
using Master.UserAuth.Permissions;
using Master.ViewModels.RobotLicense;
using Master.ViewModels.RobotLicenses;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RobotLicenses;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Utilities.QLicenseCore;
using System.IO.Compression;
using System.Text;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using LicenseTypes = EVVIVIO.Utilities.QLicenseCore.LicenseTypes;

namespace Master.Controllers;

[TypeFilter(typeof(CommonExceptionFilter<RobotLicensesController>))]
public class RobotLicensesController : AbstractTabulatorController, IPresentationController
{
    private readonly IStringLocalizer<RobotLicensesController> _localizer;
    /// <summary>
    /// Checks raw license text; in this controller only TryGetRobotLicense calls it.
    /// </summary>
    private readonly ICompetitiveLicenseManager _competitiveLicenseManager;
    private readonly IAccessGroupsService _accessGroupsService;
    private readonly IRobotService _robotService;
    private readonly IRobotLicenseService _robotLicenseService;

    protected override Sections Section => Sections.RobotLicenses;

    /// <summary>
    /// Expression-bodied, so a new list is built on every read and the display names come from the
    /// localizer at that moment. FullName holds the property path the filter applies to.
    /// LicenseTypes here is the QLicenseCore enum brought in by the using alias, not the
    /// common-model enum.
    /// </summary>
    protected override List<FilterTypeDescription> FilterFields => new()
    {
        new FilterTypeDescription
        {
            DisplayName = _localizer["LicenseUID"], FullName = "LicenseEntity.LicenseUID", TypeName = "String"
        },
        new FilterTypeDescription
            { DisplayName = _localizer["Name"], FullName = "LicenseEntity.Name", TypeName = "String" },
        new FilterTypeDescription
        {
            DisplayName = _localizer["ExpirationDateStart"],
            FullName = "LicenseEntity.ExpirationDateStart", TypeName = "datetime"
        },
        new FilterTypeDescription
        {
            DisplayName = _localizer["ExpirationDateEnd"],
            FullName = "LicenseEntity.ExpirationDateEnd", TypeName = "datetime"
        },
        new FilterTypeDescription
        {
            DisplayName = _localizer["LicenseType"], FullName = "LicenseType", TypeName = "Enum",
            EnumNames = Enum.GetNames(typeof(LicenseTypes))
        },
        new FilterTypeDescription
        {
            DisplayName = _localizer["LicenseStatus"], FullName = "LicenseStatus",
            TypeName = "Enum",
            EnumNames = Enum.GetNames(typeof(LicenseViewStatus))
        },
        new FilterTypeDescription { DisplayName = _localizer["LicenseUtilizationStatus"] },
        new FilterTypeDescription
        {
            DisplayName = _localizer["AccessGroup"], FullName = "AccessGroup",
            TypeName = "Collection"
        }
    };


    /// <summary>
    /// The base class receives the shared services; this class keeps its own references to the
    /// services its actions call.
    /// </summary>
    public RobotLicensesController(
        IAuditService auditService,
        IStringLocalizer<RobotLicensesController> localizer,
        IStringLocalizer<Master.Shared.SharedResource> sharedLocalizer,
        ICompetitiveLicenseManager competitiveLicenseManager,
        IAccessGroupsService groupsService,
        ISettingsService settingsService,
        IMasterUser user,
        IRobotService robotService,
        IRobotLicenseService robotLicenseService,
        IMapper mapper
    )
        : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, groupsService)
    {
        _localizer = localizer;
        _competitiveLicenseManager = competitiveLicenseManager;
        _accessGroupsService = groupsService;
        _robotService = robotService;
        _robotLicenseService = robotLicenseService;
        // Without this provider, Encoding.GetEncoding(866) in UploadBatch throws on .NET, because
        // code pages other than the Unicode and ASCII ones are not built in.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    /// <summary>
    /// Returns one page of rows for the grid, using the Skip and Take values from the request.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.RobotLicenses_ViewList)]
    [HttpPost]
    public async Task<RobotListResponse> List(RobotListRequest request, bool showAllLicenses)
    {
        // The flag is also stored on the filter set, so code that only receives FiltersSet sees
        // the same choice as the explicit argument.
        request.FiltersSet.ShowAllLicenses = showAllLicenses;
        var operatorGroups = await _robotService.ListAsync(
            showAllLicenses,
            request.FiltersSet,
            request.Sorters,
            request.Skip,
            request.Take);

        return new RobotListResponse(operatorGroups.Items, operatorGroups.Total, request.Size, false);
    }

    /// <summary>
    /// Needs the ReadSecrets permission, while the list endpoints need ViewList. The view model is
    /// built from an empty queryable, so the page itself carries no license rows.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.RobotLicenses_ReadSecrets)]
    public async Task<IActionResult> Index()
    {
        ViewBag.CanCreate = await CurrentUserHasPermissionAsync(PermissionEnum.RobotLicenses_Create);
        ViewBag.ItemsCount = await _robotService.GetCountAsync();
        var requestSettings = HttpContext.GetRequestSettings();
        var model = PrepareVM(new List<RobotListItem>().AsQueryable());
        return View(model);
    }

    /// <summary>
    /// Unlike List, this endpoint ignores the request's Skip and Take values, and showAllLicenses
    /// defaults to true.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.RobotLicenses_ViewList)]
    [HttpPost]
    public async Task<RobotListResponse> AllList(
        RobotListRequest request = null,
        bool showAllLicenses = true
    )
    {
        // The window is fixed: it always starts at 0 and takes 30 rows, whatever paging the caller
        // asked for.
        var licenses = await _robotService.ListAsync(showAllLicenses, request.FiltersSet, request.Sorters,
            0, 30);
        return new RobotListResponse(licenses.Items, licenses.Total, request.Size, false);
    }

    /// <summary>
    /// Writes the CSV straight into the response body. The audit record is written first, then the
    /// headers, because headers have to be set before any body bytes are sent.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.RobotLicenses_ReadSecrets)]
    [HttpPost]
    public async Task<IActionResult> ExportToCsv(
        RobotListRequest request,
        CancellationToken cancellationToken,
        bool showAllLicenses = false
    )
    {
        await AddAuditRecord(LoggableAction.Read, null, "RobotLicenses - export to CSV", "");

        // The effective row limit is passed to the streaming helper together with the row source.
        var exportCsvLimit = await GetEffectiveCsvExportLimitAsync();
        Response.Headers.Append("Content-Disposition", "attachment; filename=robot-licenses.csv");
        Response.Headers.Append("Content-Type", "text/csv");

        // Column order follows the selectors: UID, start date, end date, name, type, status,
        // IsFree, and access group name. The access group column is empty when a license has no
        // group.
        await StreamCsvResponseAsync(
            _robotService.StreamAsync(showAllLicenses, request.FiltersSet, request.Sorters),
            cancellationToken,
            exportCsvLimit,
            l => l.LicenseUID,
            l => l.ExpirationDateStart.ToDateString(),
            l => l.ExpirationDateEnd.ToDateString(),
            l => l.Name,
            l => l.LicenseType.ToString(),
            l => l.LicenseStatus.ToString(),
            l => l.IsFree.ToString(),
            l => l.AccessGroup?.Name ?? string.Empty
        );

        // The body has already been written by the streaming helper, so the action returns a
        // result that adds nothing more.
        return new EmptyResult();
    }

    [PermissionAuthorize(PermissionEnum.RobotLicenses_Create)]
    [HttpGet]
    public async Task<IActionResult> Create()
    {
        // The group list holds only groups available to the user for the Create permission.
        var robotLicenseInput = new RobotLicenseCreateModel()
        {
            AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.RobotLicenses_Create)
        };
        return View(robotLicenseInput);
    }

    /// <summary>
    /// Reads the whole upload as UTF-8 text. That same string is validated and then stored as the
    /// license content through the RobotLicenseModel constructor.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.RobotLicenses_Create)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(RobotLicenseCreateModel robotLicenseInput)
    {
        string serializedLicenseToSave = null;

        if (ModelState.IsValid)
        {
            var binaryReader = new BinaryReader(robotLicenseInput.LicenseFile.OpenReadStream());
            var licenseBytes = binaryReader.ReadBytes((int)robotLicenseInput.LicenseFile.Length);
            serializedLicenseToSave = Encoding.UTF8.GetString(licenseBytes);

            var robotLicenseData = await TryGetRobotLicense(serializedLicenseToSave);

            // A non-empty Message means the license was rejected, and Model is null in that case.
            if (!string.IsNullOrEmpty(robotLicenseData.Message))
            {
                ModelState.AddModelError(string.Empty, robotLicenseData.Message);
            }
            else
            {
                // Applies the user-entered name and group over what was read from the license
                // itself.
                robotLicenseData.Model.Update(
                    robotLicenseInput.Name,
                    robotLicenseInput.AccessGroupId
                );

                // AddAsync takes a collection, so a single license is wrapped in a one-element
                // collection expression.
                await _robotLicenseService.AddAsync([robotLicenseData.Model]);
                var logActionText =
                    $"Robot license \"{robotLicenseData.Model.LicenseName}\" type \"{robotLicenseData.Model.LicenseType}\" expiration date \"{robotLicenseData.Model.ExpirationDateEnd}\" has been added successfully";
                await AddAuditRecord(LoggableAction.Create, null, logActionText, robotLicenseData.Model.LicenseUid);
                return RedirectToAction(nameof(Index));
            }
        }

        // Reached both for invalid form input and for a rejected license; the same error audit
        // covers both.
        await AddAuditRecord(LoggableAction.Error, null, GetModelStateErrors(), "");
        // The group list is not posted back with the form, so it has to be rebuilt before the view
        // is shown again.
        robotLicenseInput.AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.RobotLicenses_Create);
        return View(robotLicenseInput);
    }

    [PermissionAuthorize(PermissionEnum.RobotLicenses_Create)]
    [HttpGet]
    public async Task<IActionResult> UploadBatch()
    {
        var robotLicenseInput = new RobotLicenseBatchInputModel()
        {
            AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.RobotLicenses_Create),
        };
        return View(robotLicenseInput);
    }

    /// <summary>
    /// Each zip entry is treated as one license. An entry that fails validation is recorded in
    /// SkippedMessages and does not stop the batch. Accepted entries are named from Series plus a
    /// running suffix, and all of them are saved together at the end.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.RobotLicenses_Create)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> UploadBatch(RobotLicenseBatchInputModel robotLicenseInput)
    {
        var result = new RobotLicenseBatchUploadResult();
        // check the file extension
        var extension = Path.GetExtension(robotLicenseInput.LicenseFile.FileName).ToLower();
        // The check is case-insensitive because of ToLower. A wrong extension only adds an error,
        // and that error keeps the archive from being read below.
        if (extension != ".zip")
        {
            ModelState.AddModelError("", _localizer["FileMustBeZipArchiveErrorMessage"]);
        }

        var addedRobotLicenses = new List<RobotLicenseModel>();
        if (ModelState.IsValid)
        {
            var binaryReader = new BinaryReader(robotLicenseInput.LicenseFile.OpenReadStream());
            var zipArchiveBytes = binaryReader.ReadBytes((int)robotLicenseInput.LicenseFile.Length);
            // Numbering starts at 1 when no start suffix is given.
            var suffix = robotLicenseInput.StartSuffix ?? 1;
            try
            {
                using var inputStream = new MemoryStream(zipArchiveBytes);
                // Code page 866 is used to decode entry names that are not flagged as UTF-8. This
                // call needs the provider registered in the constructor.
                using var archive = new ZipArchive(inputStream, ZipArchiveMode.Read, leaveOpen: false, Encoding.GetEncoding(866));
                // read all entries in the ZipArchive
                foreach (var entry in archive.Entries)
                {
                    {
                        using var outputStream = new MemoryStream();
                        await using var entryStream = await entry.OpenAsync();
                        await entryStream.CopyToAsync(outputStream);
                        var licenseBase64String = Encoding.UTF8.GetString(outputStream.ToArray());

                        var robotLicenseData = await TryGetRobotLicense(licenseBase64String);

                        if (!string.IsNullOrEmpty(robotLicenseData.Message))
                        {
                            // The entry's full path inside the archive is used as a prefix, so the
                            // result page can say which file was skipped.
                            result.SkippedMessages.Add($"{entry.FullName}: {robotLicenseData.Message}");
                            continue;
                        }

                        // The returned suffix is used for this license's name, and the next lookup
                        // starts one past it. For example, if the service returns 7, this license
                        // is named with 7 and the next search starts at 8.
                        var uniqueSuffix = await _robotLicenseService.GetUniqueLicenseNameAsync(
                            robotLicenseInput.Series,
                            suffix
                        );

                        suffix = uniqueSuffix + 1;
                        var robotLicense = robotLicenseData.Model;
                        robotLicense.Update(
                            RobotLicenseService.LicenseName(robotLicenseInput.Series, uniqueSuffix),
                            robotLicenseInput.AccessGroupId
                        );

                        addedRobotLicenses.Add(robotLicense);
                        result.SuccessCount++;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while reading the archive becomes one localized error. Licenses
                // already collected from earlier entries are then dropped, because saving below
                // needs a valid ModelState.
                ModelState.AddModelError("", _localizer["ZipArchiveProcessingErrorMessage"]);
            }
        }

        // Saving happens only after every entry has been read. A batch that fails partway
        // therefore adds nothing.
        if (ModelState.IsValid)
        {
            // Called even when every entry was skipped. Audit records are written only when
            // something was added.
            await _robotLicenseService.AddAsync(addedRobotLicenses);

            if (addedRobotLicenses.Any())
            {
                foreach (var addedRl in addedRobotLicenses)
                {
                    var logActionText =
                        $"Robot license \"{addedRl.LicenseName}\" type \"{addedRl.LicenseType}\" expiration date \"{addedRl.ExpirationDateEnd.Date}\" has been added successfully";
                    await AddAuditRecord(LoggableAction.Create, null, logActionText, addedRl.LicenseUid);
                }

                // After one record per license, a single summary record gives the total count.
                await AddAuditRecord(LoggableAction.Create, null,
                    $"{addedRobotLicenses.Count} robot licenses added successfully", "");
            }

            // The result page shows SuccessCount and the skipped-entry messages.
            return View("UploadBatchResult", result);
        }


        // All model-state error messages are joined with no separator into one audit text.
        var errors = "";
        foreach (var modelState in ModelState.Values)
        {
            foreach (var error in modelState.Errors)
            {
                errors += error.ErrorMessage;
            }
        }

        await AddAuditRecord(LoggableAction.Error, null, errors, "");

        robotLicenseInput.AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.RobotLicenses_Create);
        return View(robotLicenseInput);
    }

    /// <summary>
    /// Accepts a license whose status is Valid or AboutToExpire; any other status is rejected. Only
    /// then is the license's entity ID looked up among stored UIDs. On success the result has an
    /// empty Message and a model built from the parsed license info and the original text.
    /// </summary>
    private async Task<RobotLicenseModelResult> TryGetRobotLicense(string licenseBase64String)
    {
        var licenseInfo = _competitiveLicenseManager.ValidateRobotLicense(licenseBase64String);
        if (licenseInfo.Status != LicenseStatus.Valid && licenseInfo.Status != LicenseStatus.AboutToExpire)
        {
            return new RobotLicenseModelResult(_localizer["InvalidLicenseMessage"], null);
        }

        var exists = await _robotLicenseService.CheckLicenseUidExistsAsync(licenseInfo.Entity.ID);
        if (exists)
        {
            return new RobotLicenseModelResult(_localizer["LicenseExistsError"], null);
        }

        return new RobotLicenseModelResult(string.Empty,
            new RobotLicenseModel(licenseInfo, licenseBase64String));
    }

    /// <summary>
    /// Opening the edit form needs ReadSecrets, not Edit. The form is disabled when the user cannot
    /// edit licenses in the license's current access group.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.RobotLicenses_ReadSecrets)]
    [HttpGet]
    public async Task<IActionResult> Edit(int id)
    {
        var license = await _robotLicenseService.GetByIdAsync(id);
        if (license is null)
        {
            return NotFound();
        }

        var robotLicenseInput = new RobotLicenseEditModel()
        {
            Name = license.Name,
            AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.RobotLicenses_Edit, license.AccessGroupId)
        };

        ViewBag.IsDisabled = await IsDisableEditViewModelAsync(license.AccessGroupId, PermissionEnum.RobotLicenses_Edit);
        // Licenses without a name are identified by their UID in the audit text.
        var lisenceName = !string.IsNullOrEmpty(license.Name) ? license.Name : license.LicenseUid;
        // Viewing the form is logged under the Update action, with text saying the license was
        // read.
        await AddAuditRecord(LoggableAction.Update, license.Id, $"Robot license \"{lisenceName}\" was read",
            lisenceName);
        return View(robotLicenseInput);
    }

    /// <summary>
    /// Maps the stored license to a RobotLicenseModel and changes only its name and access group. A
    /// ConcurrentUpdateException is audited and swallowed, and the user is redirected to Index
    /// either way.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.RobotLicenses_Edit)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Edit(int id, RobotLicenseEditModel robotLicenseInput)
    {
        var sourceRobotLicense = await _robotLicenseService.GetByIdAsync(id);
        if (ModelState.IsValid)
        {
            var robotLicense = this.Mapper.Map<RobotLicenseModel>(sourceRobotLicense);
            robotLicense.Update(
                robotLicenseInput.Name,
                robotLicenseInput.AccessGroupId
            );

            try
            {
                await _robotLicenseService.UpdateAsync(robotLicense);
                await AddAuditRecord(LoggableAction.Update, sourceRobotLicense.Id,
                    "Robot license was edited successfully", sourceRobotLicense.LicenseUid);
            }
            catch (ConcurrentUpdateException ex)
            {
                await AddAuditRecord(LoggableAction.Update, sourceRobotLicense.Id, ex.Message,
                    sourceRobotLicense.LicenseUid);
            }

            return RedirectToAction(nameof(Index));
        }

        // Invalid input is audited under Update with the joined model-state errors.
        await AddAuditRecord(LoggableAction.Update, sourceRobotLicense.Id, GetModelStateErrors(),
            sourceRobotLicense.LicenseUid);

        // The disabled flag is based on the stored group. The dropdown, however, preselects the
        // group the user posted.
        ViewBag.IsDisabled = await IsDisableEditViewModelAsync(sourceRobotLicense.AccessGroupId, PermissionEnum.RobotLicenses_Edit);
        robotLicenseInput.AccessGroupsList = await GetAvailableAccessGroupsAsync(
            PermissionEnum.RobotLicenses_Edit,
            robotLicenseInput.AccessGroupId);

        return View(robotLicenseInput);
    }

    /// <summary>
    /// The optional message is filled when DeleteLicense redirects back here after a failed delete.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.RobotLicenses_Delete)]
    [HttpGet]
    public async Task<ActionResult> Delete(int id, string message = null)
    {
        var license = await _robotLicenseService.GetByIdAsync(id);
        if (!String.IsNullOrEmpty(message))
        {
            ViewBag.ErrorMessage = message;
        }

        var result = Mapper.Map<RobotLicenseViewModelRemove>(license);
        return View(result);
    }

    /// <summary>
    /// Bound to POST Delete through ActionName, because it has the same parameters as the GET
    /// action.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.RobotLicenses_Delete)]
    [HttpPost]
    [ActionName("Delete")]
    public async Task<ActionResult> DeleteLicense(int id)
    {
        var license = await _robotLicenseService.GetByIdAsync(id);
        if (license is null)
        {
            return NotFound();
        }

        try
        {
            await _robotLicenseService.DeleteAsync(id);
            await AddAuditRecord(LoggableAction.Delete, license.Id, $"License \"{license.DisplayName}\" has been deleted",
                license.LicenseUid);
            return RedirectToAction(nameof(Index));
        }
        catch (NotAuthorizedException)
        {
            // Authorization failures are rethrown, so they are not turned into the generic failure
            // message below.
            throw;
        }
        catch (Exception)
        {
            await AddAuditRecord(LoggableAction.Delete, license.Id,
                "An attempt to delete the robot license failed.");
            // The localized error travels as a route value and is shown by the GET Delete action.
            return RedirectToAction(nameof(Delete), new { id = license.Id, message = _localizer["LicenseDeletedError"] });
        }
    }

    /// <summary>
    /// Deletes a batch and writes one audit record per requested id. A success with no exception
    /// gets a delete record. An id missing from the result, or marked as failed, gets a failure
    /// record. A success with IsExceptiopnThrown set gets no record. The response is always Ok.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.RobotLicenses_Delete)]
    [HttpPost]
    public async Task<IActionResult> DeleteMultipleLicenses([FromBody] int[] ids)
    {
        var deletionResult = await _robotLicenseService.BulkDeleteAsync(ids);

        foreach (var id in ids)
        {
            if (deletionResult.TryGetValue(id, out var resultTuple) && resultTuple.Result)
            {
                if (!resultTuple.IsExceptiopnThrown)
                {
                    await AddAuditRecord(LoggableAction.Delete, id,
                        $"License \"{resultTuple.Name}\" has been deleted", resultTuple.Uid);
                }
            }
            else
            {
                await AddAuditRecord(LoggableAction.Delete, id,
                    "An attempt to delete the robot license failed.");
            }
        }

        return Ok();
    }

    /// <summary>
    /// Either Message is non-empty and Model is null, or Message is empty and Model holds the
    /// license ready to save.
    /// </summary>
    private record RobotLicenseModelResult(string Message, RobotLicenseModel Model);
}
