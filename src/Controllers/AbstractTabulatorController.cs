/*
 * Table controller tied to a Sections value, which supplies its controller name, the key for its
 * CSV column headers and the default audit section. Derived controllers write audit entries tagged
 * with the current user's login. They also build edit comments that describe an access-group
 * change by looking up the old and new groups through the access-group service. Resource-level
 * checks run through ASP.NET Core authorization with a PermissionRequirement and throw
 * NotAuthorizedException when they fail.
 */
using Master.Services.Extensions;
using Master.Services.Presentation.Lists;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Extensions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;
using EVVIVIO.Master.Common.ViewModels;
using System.Text;
using Master.UserAuth.Permissions;
using AutoMapper;

namespace Master.Controllers;

public abstract class AbstractTabulatorController : AbstractTableController
{
    protected readonly IStringLocalizer Localizer;
    protected readonly IStringLocalizer SharedLocalizer;
    protected readonly IAuditService AuditService;
    protected readonly IMapper Mapper;
    private readonly IAccessGroupsService _accessGroupsService;
    private readonly IAuthorizationService _authorizationService;

    protected abstract Sections Section { get; }

    protected override string ControllerName => Section.ToString();
    /// <summary>
    /// A new empty list on each read; the CSV headers here come from the column definitions in
    /// FieldNames instead.
    /// </summary>
    protected override List<FilterTypeDescription> FilterFields => new();

    protected AbstractTabulatorController(
        IStringLocalizer localizer,
        IStringLocalizer sharedLocalizer,
        IAuditService auditService,
        ISettingsService settingsService,
        IMasterUser user,
        IMapper mapper,
        IAccessGroupsService accessGroupsService) : base(user, settingsService)
    {
        Localizer = localizer;
        SharedLocalizer = sharedLocalizer;
        AuditService = auditService;
        Mapper = mapper;
        _accessGroupsService = accessGroupsService;
    }
    
    /// <summary>
    /// Only this constructor sets the authorization service that
    /// ThrowExceptionIfAuthorizationIsfailed uses, so a controller that calls that method has to be
    /// built through it.
    /// </summary>
    protected AbstractTabulatorController(
                            IStringLocalizer localizer,
                            IStringLocalizer sharedLocalizer,
                            IAuditService auditService,
                            ISettingsService settingsService,
                            IMasterUser user,
                            IMapper mapper,
                            IAccessGroupsService accessGroupsService,
                            IAuthorizationService authorizationService
    ) : this(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
    {
        _authorizationService = authorizationService;
    }
    

    protected override IndexViewModel<T> PrepareVM<T>(IQueryable<T> items)
    {
        var itemsVM = base.PrepareVM(items);
        return itemsVM;
    }

    protected override string[] FieldNames()
    {
        // Column titles are localized with both localizers and looked up by the section name
        // passed through ToCamelCase.
        var columns = ColumnDefinitionsProvider.PrepareCsvDefinition(ControllerName.ToCamelCase(), Localizer, SharedLocalizer);
        return columns.Select(p => p.Title).ToArray();
    }

    protected virtual string GetChangesString(AccessGroup? oldGroup, AccessGroup? newGroup)
    {
        // Returns no text when the group is unchanged or there was no old group. E.g. old 5 with
        // new 7, or with new null, reports the old group as removed; null with null compares equal
        // and returns nothing.
        if (oldGroup?.Id == newGroup?.Id || oldGroup == null)
        {
            return string.Empty;
        }

        return $"Removed group: \"{oldGroup.Name}\". ";
    }

    protected virtual string GetSelectedGroupString(AccessGroup? group)
    {
        if (group == null)
        {
            return string.Empty;
        }

        return $"Selected group: \"{group.Name}\".";
    }
    [System.Runtime.CompilerServices.OverloadResolutionPriority(1)] // a null id picks this overload, not the text-id one
    protected async Task AddAuditRecord(
            LoggableAction action,
            long? changedObjectId = null,
            string comment = "",
            string changedObjectName = ""
            )
    {
        // Uses the controller's own Section as the audit section and stores the numeric id as
        // text, or null when no id is given.
        await AuditService.AddAuditRecord(_currentUser.Login, action, Section.ToString(), changedObjectId?.ToString(), comment, changedObjectName);
    }

    /// <summary>
    /// For entries that belong to a section other than this controller's own.
    /// </summary>
    protected async Task AddAuditRecord(
            LoggableAction action,
            string section,
            long? changedObjectId = null,
            string comment = "",
            string changedObjectName = ""
            )
    {
        await AuditService.AddAuditRecord(_currentUser.Login, action, section, changedObjectId?.ToString(), comment, changedObjectName);
    }

    protected async Task AddAuditRecord(
        LoggableAction action,
        string? changedObjectId,
        string comment = "",
        string changedObjectName = ""
    )
    {
        await AuditService.AddAuditRecord(_currentUser.Login, action, Section.ToString(), changedObjectId?.ToString(), comment, changedObjectName);
    }

    protected string CollectStateErrorMessages()
    {
        var sb = new StringBuilder();

        foreach (var field in ModelState.Values)
        {
            foreach (var err in field.Errors)
            {
                sb.Append(err.ErrorMessage);
            }
        }

        return sb.ToString();
    }

    protected async Task<string> PrepareAuditData<TEntity, TInput>(
            TEntity entity,
            TInput dataInput,
            Func<TEntity, long?>? getOldGroupId = null,
            Func<TInput, long?>? getNewGroupId = null,
            string? section = null
    )
    {
        var oldGroupId = getOldGroupId?.Invoke(entity);
        var newGroupId = getNewGroupId?.Invoke(dataInput);

        // Both lookups start before either is awaited; an absent id gives an already completed
        // null task, so WhenAll always waits on two tasks.
        var oldGroupTask = oldGroupId.HasValue
            ? _accessGroupsService.FindAsync(oldGroupId.Value)
            : Task.FromResult<AccessGroup?>(null);

        var newGroupTask = newGroupId.HasValue
            ? _accessGroupsService.FindAsync(newGroupId.Value)
            : Task.FromResult<AccessGroup?>(null);

        await Task.WhenAll(oldGroupTask, newGroupTask);

        // .Result returns at once because WhenAll has already completed both tasks.
        var oldGroup = oldGroupTask.Result;
        var newGroup = newGroupTask.Result;

        // --- лог ---
        var comment =
            $"{section} was edited successfully. " +
            GetChangesString(oldGroup, newGroup) +
            GetSelectedGroupString(newGroup);

        // E.g. section "Users", old group Sales and new group Ops give: Users was edited
        // successfully. Removed group: "Sales". Selected group: "Ops". A null section is rendered
        // as empty text.
        return comment;
    }
    
    /// <summary>
    /// Проверяет, что у пользователя есть указанное разрешение на ресурс, иначе выбрасывает исключение
    /// </summary>
    public async Task ThrowExceptionIfAuthorizationIsfailed(IRestrictedEntity resource, PermissionEnum permission)
    {
        // Checks the request's user principal against the resource, using a requirement named
        // after the permission enum member's name.
        var authorization = await _authorizationService.AuthorizeAsync(User, resource,
            new PermissionRequirement(permission.ToString()));
        if (!authorization.Succeeded)
        {
            throw new NotAuthorizedException();
        }
    }
}
