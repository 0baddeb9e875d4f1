/*
 * Shows, adds and deletes the single stored master license, answering the page with a view and the
 * add and delete calls with JSON. Index fetches whatever license text is stored, runs it through
 * the license manager's validation and renders that result. CreateMasterLicense runs the same
 * validation on the submitted text and stores the text only when the status comes back Valid. Each
 * successful add or delete writes an audit record under the same section name. Permission
 * attributes guard every action, and the view also gets flags so it can show or hide the add and
 * delete controls.
 */
using AutoMapper;
using Master.Shared;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterLicenses;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.Common.Identity;
using System;
using System.Threading.Tasks;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Utilities.QLicenseCore;

namespace Master.Controllers
{
    public class MasterLicenseController : Controller
    {
        private readonly IMasterLicenseManager _masterLicenseManager;
        private readonly IMasterLicenseListService _masterLicenseListService;
        private readonly IAuditService _auditService;
        private readonly IStringLocalizer<MasterLicenseController> _localizer;
        private readonly IStringLocalizer<SharedResource> _sharedLocalizer;
        private readonly IMasterUser _user;

        /// <summary>
        /// Passed as both the section and the final argument of every audit record this controller
        /// writes.
        /// </summary>
        private const string SECTION = "MasterLicense";

        public MasterLicenseController(
            IMasterLicenseManager masterLicenseManager,
            IMasterLicenseListService masterLicenseListService,
            IStringLocalizer<MasterLicenseController> localizer,
            IStringLocalizer<SharedResource> sharedLocalizer,
            IAuditService auditService,
            IMasterUser user)
        {
            _masterLicenseManager = masterLicenseManager;
            _masterLicenseListService = masterLicenseListService;
            _localizer = localizer;
            _auditService = auditService;
            _sharedLocalizer = sharedLocalizer;
            _user = user;
        }

        [PermissionAuthorize(PermissionEnum.MasterLicenseRead)]
        public async Task<IActionResult> Index()
        {
            // When nothing is stored, the null-conditional passes null instead of throwing, and
            // the view gets whatever validation result comes back for that input.
            var licenseViewData = await _masterLicenseManager.GetMasterLicenseValidationResultAsync((await _masterLicenseListService.GetLicenseAsync())?.LicFile);

            // These flags only shape the page; the add and delete actions still check their own
            // permission attributes.
            ViewBag.CanAddLicense = await _user.HasPermissionAsync(PermissionEnum.MasterLicenseAdd);
            ViewBag.CanDeleteLicense = await _user.HasPermissionAsync(PermissionEnum.MasterLicenseDelete);

            return View(licenseViewData);
        }

        [PermissionAuthorize(PermissionEnum.MasterLicenseAdd)]
        [HttpPost]
        public async Task<JsonResult> CreateMasterLicense(string license)
        {
            // Null or empty text is rejected before validation, so nothing is stored or audited
            // and the caller gets an Invalid status.
            if (string.IsNullOrEmpty(license))
            {
                return new JsonResult(new
                {
                    Status = LicenseStatus.Invalid,
                    Message = _localizer["EmptyLicenseFileError"].Value
                });
            }

            try
            {
                var licenseInfo = await _masterLicenseManager.GetMasterLicenseValidationResultAsync(license);

                // Only a Valid status leads to storing the text; every other status is returned
                // with its message and nothing is saved.
                if (licenseInfo.Status == LicenseStatus.Valid)
                {
                    await _masterLicenseListService.CreateAsync(new MasterLicenseModel
                    {
                        LicFile = license
                    });

                    await _auditService.AddAuditRecord(_user.Login, LoggableAction.Add, SECTION, null,
                        "Master license has been successfully added", SECTION);

                    return new JsonResult(new { licenseInfo.Status, Message = _localizer["LicenseSuccessfullyAddedMessage"].Value });
                }

                // The first element of the validation message is used as a key into the shared
                // resources, and the localized string goes back as the message.
                return new JsonResult(new { licenseInfo.Status, Message = _sharedLocalizer[licenseInfo.Message.Item1] });
            }
            catch (Exception exception)
            {
                // Any exception from validating, storing or auditing ends up here. Because the
                // license is stored before the audit call, a failure while auditing still reports
                // Invalid even though the text was already saved.
                return new JsonResult(new
                {
                    Status = LicenseStatus.Invalid,
                    Message = exception.Message + "\n" + exception.InnerException
                });
            }
        }

        [PermissionAuthorize(PermissionEnum.MasterLicenseDelete)]
        [HttpDelete]
        public async Task<JsonResult> DeleteMasterLicense()
        {
            // Takes no identifier, so it removes the one stored license, and the audit record is
            // written only after the delete completes.
            await _masterLicenseListService.DeleteAsync();

            await _auditService.AddAuditRecord(_user.Login, LoggableAction.Delete, SECTION, null,
                "Master license has been deleted", SECTION);

            // Returns a bare localized string rather than a status object, unlike the add action.
            return new JsonResult(_localizer["AbsentLicenseMessage"].Value);
        }
    }
}
