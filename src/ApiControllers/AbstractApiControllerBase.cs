/*
 * Shared base for API controllers that writes audit records and checks permissions for the current
 * user. Every audit helper first checks the "AuditAPI" feature flag and does nothing when it is
 * off; otherwise it forwards the login, action, section, object id and client IP to the audit
 * service. Derived classes supply Section and pass their dependencies through one of the two
 * constructors.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;
using Master.UserAuth.Permissions;

namespace Master.ApiControllers;

public abstract class AbstractApiControllerBase : ControllerBase
{
    protected IMasterUser _currentUser;

    /// <summary>
    /// Аудит-сервис
    /// </summary>
    protected readonly IAuditService AuditService;

    private readonly IFeatureManager _featureManager;
    /// <summary>
    /// Assigned only by the four-argument constructor, so a controller that calls
    /// ThrowExceptionIfAuthorizationIsfailedAsync must be built with that one.
    /// </summary>
    private readonly IAuthorizationService _authorizationService;

    /// <summary>
    /// Раздел, к которому относятся записи аудита
    /// </summary>
    protected abstract Sections Section { get; }

    protected AbstractApiControllerBase(IAuditService auditService, IMasterUser user, IFeatureManager featureManager)
    {
        AuditService = auditService;
        _currentUser = user;
        _featureManager = featureManager;
    }

    protected AbstractApiControllerBase(IAuditService auditService, IMasterUser user, IFeatureManager featureManager,
        IAuthorizationService authorizationService) : this(auditService, user, featureManager)
    {
        _authorizationService = authorizationService;
    }

    /// <summary>
    /// Logs under the controller's own Section, with the current user's login and the IP read from
    /// the current Request; a missing object id is passed on as null.
    /// </summary>
    protected async Task AddAuditRecord(LoggableAction action, long? changedObjectId = null,
        string comment = "", string changedObjectName = "")
    {
        bool enabled = await _featureManager.IsEnabledAsync("AuditAPI");

        if (enabled)
        {
            await AuditService.AddAuditRecord(_currentUser.Login, action, Section.ToString(), changedObjectId?.ToString(),
                comment, changedObjectName, IpAddressHelper.Get(Request));
        }
    }
    protected async Task AddAuditRecord(LoggableAction action, string section, long? changedObjectId = null,
        string comment = "", string changedObjectName = "")
    {
        bool enabled = await _featureManager.IsEnabledAsync("AuditAPI");

        if (enabled)
        {
            await AuditService.AddAuditRecord(_currentUser.Login, action, section, changedObjectId?.ToString(),
                comment, changedObjectName, IpAddressHelper.Get(Request));
        }
    }
    /// <summary>
    /// Takes the login and IP from the caller instead of _currentUser and Request, so it can record
    /// an action for someone other than the current user.
    /// </summary>
    protected async Task AddAuditRecord(string login, LoggableAction action, string section, long? changedObjectId = null,
        string comment = "", string changedObjectName = "", string userIpAddress = "")
    {
        bool enabled = await _featureManager.IsEnabledAsync("AuditAPI");

        if (enabled)
        {
            await AuditService.AddAuditRecord(login, action, section, changedObjectId?.ToString(),
                comment, changedObjectName, userIpAddress);
        }
    }


    protected async Task AddAuditRecordAsync(AuthAuditRecord auditRecord)
    {
        bool enabled = await _featureManager.IsEnabledAsync("AuditAPI");

        if (enabled)
        {
            await AuditService.AddAuditRecordAsync(auditRecord);
        }
    }
    
    /// <summary>
    /// The requirement name is permission.ToString(), the enum member's name; any unsuccessful
    /// result throws, so code after the await runs only when access is granted.
    /// </summary>
    protected async Task ThrowExceptionIfAuthorizationIsfailedAsync(IRestrictedEntity resource, PermissionEnum permission)
    {
        var authorizationResult = await _authorizationService.AuthorizeAsync(
            User, resource, new PermissionRequirement(permission.ToString()));

        if (!authorizationResult.Succeeded)
        {
            throw new NotAuthorizedException();
        }
    }
    /// <summary>
    /// Unlike the method above, a denial comes back as false instead of an exception; the check
    /// runs against the access group id, which may be null.
    /// </summary>
    protected async Task<bool> CheckPermissionAsync(long? accessGroupId, PermissionEnum permission)
    {
        var UserHasAccessToSuppliesGroup = await _currentUser.CheckAccessGroupAsync(
            accessGroupId,
            permission); 
        return UserHasAccessToSuppliesGroup;
    }

    protected string GetValidationErrors()
    {
        // Flattens every error of every model-state entry into one string, e.g. errors "A" and "B"
        // give "A; B"; with no errors the result is an empty string.
        return string.Join("; ", ModelState.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage));
    }
}
