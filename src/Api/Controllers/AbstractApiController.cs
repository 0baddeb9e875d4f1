/*
 * Provides shared request checks, audit logging and created-object headers for API controllers. A
 * derived controller supplies Section, which every audit record carries and which prefixes the
 * changed-object name. Actions usually call BaseRequestValidationAsync first. It rejects invalid
 * model state with an audit record and an ArgumentException, then checks the optional access
 * group. The bad-request helpers write an audit record before returning 400 with the same message.
 * Every audit write goes through AddAuditRecordAsync, which stamps the current user's login and
 * the request IP, and writes nothing unless the "AuditAPI" feature flag is enabled.
 */
using Microsoft.AspNetCore.Mvc;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using Microsoft.FeatureManagement;

namespace Master.Api.Controllers;

public abstract class AbstractApiController(
    IAuditService auditService,
    IAccessGroupsService accessGroupsService,
    IMasterUser user,
    IFeatureManager featureManager)
    : AbstractAuditableApiController
{
    protected readonly IAuditService AuditService = auditService;
    protected readonly IAccessGroupsService AccessGroupsService = accessGroupsService;
    /// <summary>
    /// Custom response header that SetCreatedLocations fills with "GET" plus the API URL of the
    /// created object, next to the standard Location header.
    /// </summary>
    protected const string ApiLocationHeader = "X-Api-Location";
    protected readonly IMasterUser _currentUser = user;
    private readonly IFeatureManager _featureManager = featureManager;
    /// <summary>
    /// Section written into every audit record and used as the prefix of the object name, for
    /// example "MasterApi.Add".
    /// </summary>
    protected abstract Sections Section { get; }

    protected async Task BaseRequestValidationAsync(PermissionEnum permission, LoggableAction loggableAction, long? accessGroupId = null)
    {
        // Invalid input is audited as LoggableAction.Other, with the intended action kept only in
        // the object name. It is then raised as an exception rather than returned as a result, so
        // callers never continue with bad input.
        if (!ModelState.IsValid)
        {
            string comment = GetValidationErrors();
            await AddAuditRecordAsync(LoggableAction.Other, null, comment, $"{Section}.{loggableAction}");
            throw new ArgumentException(comment);
        }

        await CheckPermissionAsync(accessGroupId, permission, loggableAction);
    }

    protected async Task CheckPermissionAsync(long? accessGroupId, PermissionEnum permission, LoggableAction loggableAction)
    {
        // A null access group skips both checks, so such requests are only model-validated here.
        if (accessGroupId.HasValue)
        {
            // Check access group exists
            bool accessGroupExists = await AccessGroupsService.CheckIfExistsAsync(accessGroupId.Value);
            // A missing group is audited and thrown as ArgumentException. An existing group the
            // user cannot use throws InvalidAccessGroupException with no audit record.
            if (!accessGroupExists)
            {
                string comment = $"Access group {accessGroupId} does not exist";
                await AddAuditRecordAsync(LoggableAction.Other, null, comment, $"{Section}.{loggableAction}");
                throw new ArgumentException(comment);
            }

            // Check user permission for access group
            var userHasAccess = await _currentUser.CheckAccessGroupAsync(accessGroupId, permission);
            if (!userHasAccess)
                throw new InvalidAccessGroupException(_currentUser.Id, accessGroupId.Value);
        }
    }

    /// <summary>
    /// Flattens every error of every model-state entry into one "; "-separated string, which is
    /// empty when there are no errors.
    /// </summary>
    protected string GetValidationErrors() =>
        string.Join("; ", ModelState.Values
            .SelectMany(x => x.Errors)
            .Select(x => x.ErrorMessage));

    /// <summary>
    /// The two overloads differ only in the object-name suffix: a free string such as an action
    /// method name, or the name of the LoggableAction value.
    /// </summary>
    protected async Task<BadRequestObjectResult> ReturnBadRequestAuditAsync(string changedObject, string comment)
    {
        await AddAuditRecordAsync(LoggableAction.Other, null, comment, Section + "." + changedObject);
        return BadRequest(comment);
    }
    
    protected async Task<BadRequestObjectResult> ReturnBadRequestAuditAsync(LoggableAction loggableAction, string comment)
    {
        await AddAuditRecordAsync(LoggableAction.Other, null, comment, $"{Section}.{loggableAction}");
        return BadRequest(comment);
    }

    private async Task AddAuditRecordAsync(LoggableAction action, long? changedObjectId = null, string comment = "", string changedObjectName = "")
    {
        // When the flag is off the record is dropped silently, and callers still throw or return
        // as usual.
        bool enabled = await _featureManager.IsEnabledAsync("AuditAPI");

        if (enabled)
        {
            await AuditService.AddAuditRecord(
               _currentUser.Login,
               action,
               Section.ToString(),
               changedObjectId?.ToString(),
               comment,
               changedObjectName,
               IpAddressHelper.Get(Request));
        }
    }

    protected void SetCreatedLocations(long? createdId, string apiPathTemplate, string editPathTemplate, bool skipDefaultRoute = false)
    {
        if (!createdId.HasValue)
        {
            return;
        }

        var baseUrl = $"{Request.Scheme}://{Request.Host}";

        if (skipDefaultRoute)
        {
            Response.Headers[ApiLocationHeader] = $"GET {baseUrl}/{apiPathTemplate}/{createdId}";
            Response.Headers.Location = $"{baseUrl}/{editPathTemplate}/{createdId}";
        }
        else
        {
            // The default route inserts "api/v2/" before the API template and "/Edit/" before the
            // id in the edit URL.
            Response.Headers[ApiLocationHeader] = $"GET {baseUrl}/api/v2/{apiPathTemplate}/{createdId}";
            Response.Headers.Location = $"{baseUrl}/{editPathTemplate}/Edit/{createdId}";
        }
    }
}
