/*
 * Serves the page for viewing and editing Active Directory settings. The GET action records a view
 * audit, loads the stored settings, and turns stale credential info or per-setting decryption
 * failures into model errors without blocking the page. The POST action validates the submitted
 * model, saves it, clears both provider caches and records an edit audit with the changed
 * parameters that the service returns. Both actions set ViewBag.IsDisabled from the edit
 * permission and render the same view.
 */
using FluentValidation;
using Master.Shared;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Infrastructure.UserAuth;

namespace Master.Controllers;

public sealed class ActiveDirectorySettingsController : Controller
{
    /// <summary>
    /// The GET action adds errors under this key and the POST action checks for it, so the two must
    /// match.
    /// </summary>
    private const string DecryptionErrorKey = "DecryptionError";
    private readonly IActiveDirectorySettingsService _activeDirectorySettingsService;
    private readonly IEncryptionService _encryptionService;
    private readonly IAuditService _auditService;
    private readonly IMasterUser _user;
    private readonly IValidator<ActiveDirectorySettingsViewModel> _validator;
    private readonly IStringLocalizer<SharedResource> _localizer;
    private readonly LdapProvider _ldapProvider;
    private readonly ActiveDirectoryProvider _activeDirectoryProvider;

    /// <summary>
    /// Passed as the section of every audit record this controller writes.
    /// </summary>
    private static Sections Section => Sections.ActiveDirectorySettings;

    public ActiveDirectorySettingsController(
        IActiveDirectorySettingsService activeDirectorySettingsService,
        IEncryptionService encryptionService, 
        IAuditService auditService, 
        IMasterUser user,
        IValidator<ActiveDirectorySettingsViewModel> validator, 
        IStringLocalizer<SharedResource> localizer, 
        LdapProvider ldapProvider,
        ActiveDirectoryProvider activeDirectoryProvider)
    {
        _activeDirectorySettingsService = activeDirectorySettingsService;
        _encryptionService = encryptionService;
        _auditService = auditService;
        _user = user;
        _validator = validator;
        _localizer = localizer;
        _ldapProvider = ldapProvider;
        _activeDirectoryProvider = activeDirectoryProvider;
    }
    
    [PermissionAuthorize(PermissionEnum.ViewActiveDirectorySettings)]
    public async Task<IActionResult> Index()
    {
        // The view is audited before the settings load, so it is still recorded if loading later
        // throws.
        await _auditService.AddAuditRecord(_user.Login, LoggableAction.View, Section, null, null, null, ""); 
        
        var settings = await _activeDirectorySettingsService.GetSettingsDictAsync();
        
        var credentialsUpToDate = await _encryptionService.CredentialInfoIsUpToDate();
        if (!credentialsUpToDate)
        {
            ModelState.AddModelError("CredentialInfo", _localizer["CredentialInfoIsNotUpToDate"]);
        }
        
        foreach (var setting in settings)
        {
            if (setting.Value.DecryptionException != null)
            {
                // A DecryptionException is reported under the shared key with its own message; any
                // other exception becomes a model-level error (empty key) with a generic message.
                // Several failing settings each add an error.
                var (key, value) = setting.Value.DecryptionException is DecryptionException
                    ? (DecryptionErrorKey, _localizer[DecryptionErrorKey])
                    : (string.Empty, _localizer["UnexpectedErrorOccurred"]);

                ModelState.AddModelError(key, value);
            }
        }
        
        // Users with only view permission still reach this page, but it renders read-only.
        ViewBag.IsDisabled = !await _user.HasPermissionAsync(PermissionEnum.EditActiveDirectorySettings);
        return View(new ActiveDirectorySettingsViewModel(settings));
    }

    [PermissionAuthorize(PermissionEnum.EditActiveDirectorySettings)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Index(ActiveDirectorySettingsViewModel adSettings)
    {
        var credentialsUpToDate = await _encryptionService.CredentialInfoIsUpToDate();
        if (!credentialsUpToDate)
        {
            ModelState.AddModelError("CredentialInfo", _localizer["CredentialInfoIsNotUpToDate"]);
        }
        
        var validationResult = await _validator.ValidateAsync(adSettings);
        if (!validationResult.IsValid)
        {
            foreach (var error in validationResult.Errors)
            {
                ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
            }
        }

        // Saving goes ahead despite a decryption error only when that is the sole error. For
        // example, one DecryptionError entry gives ErrorCount 1, so the save runs. Adding the
        // stale-credential error above makes the count 2, which blocks it. ErrorCount counts
        // errors, not keys, so two errors under this key also block saving.
        var hasDecryptionError =
            ModelState.ContainsKey(DecryptionErrorKey) &&
            ModelState.ErrorCount == 1;
        
        if (hasDecryptionError || ModelState.IsValid)
        {
            var changedParameters = await _activeDirectorySettingsService.UpdateAsync(adSettings);

            // Both caches are cleared after the update so the providers read the new settings
            // instead of stale ones.
            _activeDirectoryProvider.InvalidateCache();
            _ldapProvider.InvalidateCache();
            
            await _auditService.AddAuditRecord(_user.Login, LoggableAction.Edit, Section, null, changedParameters,
                "ActiveDirectorySettings", "");

            // Set only after a successful save; otherwise the view shows the errors collected
            // above.
            ViewBag.Message = _localizer["SettingsSuccessfullySavedMessage"].Value;
        }
        
        ViewBag.IsDisabled = !await _user.HasPermissionAsync(PermissionEnum.EditActiveDirectorySettings);
        // Returns the submitted model rather than reloading it, so the user's input stays in the
        // form.
        return View(adSettings);
    }
}
