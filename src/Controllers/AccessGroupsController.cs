/*
 * Serves the MVC pages and endpoints for access groups: a paged list and a CSV export, create,
 * edit and delete of a group, and management of the group's links to user groups and agent groups.
 * Every action is gated by PermissionAuthorize. GET actions load the group through the
 * access-groups service, map it to a view model and render it. POST actions validate, call the
 * service, write an audit record and redirect. When the feature flag
 * "UserGroupToAccessGroupPermissions" is on, each user-group link also carries a role, so role
 * lists are built and a role is required.
 */
using AutoMapper;
using Master.Models.Group.Request;
using Master.Models.Group.Response;
using Master.Resources;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.FeatureManagement;
using IAuditService = EVVIVIO.Master.BusinessLogic.Abstractions.Services.IAuditService;
using EVVIVIO.Master.BusinessLogic;
using System.Globalization;
using System.Threading;
using EVVIVIO.Master.Common.UserAuth;

namespace Master.Controllers;

public class AccessGroupsController : AbstractTabulatorController
{
    /// <summary>
    /// Kept alongside the base class's own copy because this class writes audit records through
    /// both its own field and the inherited helper AddAuditRecord.
    /// </summary>
    private readonly IAuditService _auditService;
    private readonly IAccessGroupsService _accessGroupsService;
    private readonly IUserGroupsService _userGroupsService;
    private readonly IAgentGroupsService _agentGroupsService;
    private readonly IStringLocalizer<AccessGroupsController> _localizer;
    private readonly IMapper _mapper;
    private readonly IRoleReadService _roleReadService;
    private readonly IFeatureManager _featureManager;
    private readonly IAccessGroupsListService _groupsListService;

    /// <summary>
    /// Section key returned as ControllerName to the tabulator base class.
    /// </summary>
    private const string SECTION = "AccessGroups";

    /// <summary>
    /// groupsService is passed to the base constructor and also stored as _accessGroupsService.
    /// settingsService, user and sharedLocalizer are used only by the base class.
    /// </summary>
    public AccessGroupsController(
        IAuditService auditService,
        IAccessGroupsService groupsService,
        IUserGroupsService userGroupsService,
        IAgentGroupsService agentGroupsService,
        ISettingsService settingsService,
        IRoleReadService roleReadService,
        IFeatureManager featureManager,
        IStringLocalizer<AccessGroupsController> localizer,
        IStringLocalizer<Shared.SharedResource> sharedLocalizer,
        IMapper mapper,
        IMasterUser user,
        IAccessGroupsListService groupsListService)
        : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, groupsService)
    {
        _auditService = auditService;
        _accessGroupsService = groupsService;
        _userGroupsService = userGroupsService;
        _agentGroupsService = agentGroupsService;
        _roleReadService = roleReadService;
        _featureManager = featureManager;
        _localizer = localizer;
        _mapper = mapper;
        _groupsListService = groupsListService;
    }

    protected override string ControllerName => SECTION;

    /// <summary>
    /// A new list is built on every read, so display names follow the culture of the current
    /// request. Each FullName is a property name of AccessGroupListItem, and both fields filter as
    /// strings.
    /// </summary>
    protected override List<FilterTypeDescription> FilterFields
    {
        get
        {
            var filterFields = new List<FilterTypeDescription>
            {
                new FilterTypeDescription { DisplayName = _localizer["Name"], FullName = nameof(AccessGroupListItem.Name), TypeName = nameof(String) },
                new FilterTypeDescription { DisplayName = _localizer["Description"], FullName = nameof(AccessGroupListItem.Description), TypeName = nameof(String) }
            };
            return filterFields;
        }
    }

    protected override Sections Section => Sections.AccessGroups;

    [PermissionAuthorize(PermissionEnum.AccessGroups_Read)]
    [HttpPost]
    public async Task<AccessGroupListResponse> List(AccessGroupListRequest request)
    {
        await AddAuditRecord(LoggableAction.Read);
        var timeZoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;
        var users = await _accessGroupsService.ListAllAsync(request.FiltersSet, request.Sorters, timeZoneOffset, request.Skip, request.Take);
        return new AccessGroupListResponse(users, request.Size, false);
    }

    /// <summary>
    /// Renders the grid page. The default sort of Id ascending is applied to the request settings
    /// by reference, so PrepareVM sees it. The view model is built from an empty sequence, so no
    /// rows are embedded in the page itself.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.AccessGroups_Read)]
    public async Task<ActionResult> Index()
    {
        await AddAuditRecord(LoggableAction.Read);
        var rs = HttpContext.GetRequestSettings();
        SetDefaultSorting(ref rs, nameof(AccessGroupListItem.Id), SortType.Ascending);

        var vm = base.PrepareVM(new List<AccessGroupListItem>().AsQueryable());
        return View(vm);
    }

    [PermissionAuthorize(PermissionEnum.AccessGroups_Read)]
    [HttpPost]
    public async Task<IActionResult> ExportToCsv(AccessGroupListRequest request, CancellationToken cancellationToken)
    {
        var auditMessage = "AccessGroup - export to CSV";
        await AddAuditRecord(LoggableAction.Read, comment: auditMessage);

        var csvExportLimit = await GetEffectiveCsvExportLimitAsync();

        Response.Headers.Append("Content-Disposition", "attachment; filename=accessGroups.csv");
        Response.Headers.Append("Content-Type", "text/csv");
        // Columns in order: name, description, created and modified timestamps. Line endings are
        // removed from descriptions so each record stays on one CSV line. Dates use a fixed
        // "dd.MM.yyyy HH:mm:ss" invariant-culture format. A CreatedOn equal to DateTime.MinValue,
        // or a null ModifiedOn, becomes an empty cell.
        await StreamCsvResponseAsync(
                _groupsListService.StreamAsync(request.FiltersSet, request.Sorters, RuntimeContext.TimeZoneOffset),
                cancellationToken,
                csvExportLimit,
                l => l.Name ?? string.Empty,
                l => l.Description?.ReplaceLineEndings("") ?? string.Empty,
                l => l.CreatedOn != DateTime.MinValue ? l.CreatedOn.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : string.Empty,
                l => l.ModifiedOn.HasValue ? l.ModifiedOn.Value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : string.Empty
            );
        return new EmptyResult();
    }

    [PermissionAuthorize(PermissionEnum.AccessGroups_Create)]
    public IActionResult Create()
    {
        var model = new AccessGroupViewModel();
        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.AccessGroups_Create)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(AccessGroupViewModel accessGroup)
    {
        // On invalid input the concatenated model-state errors are audited and the form is shown
        // again with the submitted values.
        if (!ModelState.IsValid)
        {
            var error = GetModelStateErrors();
            await AddAuditRecord(LoggableAction.Create, comment: error);

            return View(accessGroup);
        }

        // The Id and Name for the audit come from the entity the service returns, since the posted
        // view model has no Id yet.
        var newGroup = await _accessGroupsService.CreateAsync(_mapper.Map<AccessGroup>(accessGroup));

        await AddAuditRecord(LoggableAction.Create, newGroup.Id, "AccessGroup has been created", newGroup.Name);

        return RedirectToAction(nameof(Index));
    }

    [PermissionAuthorize(PermissionEnum.AccessGroups_Read)]
    public async Task<IActionResult> Edit(int id)
    {
        var group = await _accessGroupsService.FindAsync(id);
        if (group is null)
            return NotFound();

        ViewBag.IsDisabled = !await CurrentUserHasPermissionAsync(PermissionEnum.AccessGroups_Edit);

        await AddAuditRecord(LoggableAction.Read, id, $"AccessGroup \"{group.Name}\" was read", group.Name);

        var vm = _mapper.Map<AccessGroupViewModel>(group);
        return View(vm);
    }

    [PermissionAuthorize(PermissionEnum.AccessGroups_Edit)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Edit(AccessGroupViewModel accessGroupModel)
    { 
        // The audit text is built by comparing the stored group with the submitted values before
        // the update is saved. For example, changing only the name gives: AccessGroup has been
        // edited<br>"Name" changed to "New". An unchanged field adds nothing.
        if (ModelState.IsValid)
        {
            var auditMessage = "AccessGroup has been edited";
            try
            {
                var accessGroup = await _accessGroupsService.FindAsync(accessGroupModel.Id);
                if (accessGroup is null)
                    return NotFound();

                if (accessGroup.Name != accessGroupModel.Name)
                {
                    auditMessage += $"<br>\"Name\" changed to \"{accessGroupModel.Name}\"";
                }
                if (accessGroup.Description != accessGroupModel.Description)
                {
                    auditMessage += $"<br>\"Description\" changed to \"{accessGroupModel.Description}\"";
                }

                var group = _mapper.Map<AccessGroup>(accessGroupModel);
                await _accessGroupsService.UpdateAsync(group);
                await AddAuditRecord(LoggableAction.Edit, accessGroupModel.Id, auditMessage, accessGroupModel.Name);
            }
            catch (ConcurrentUpdateException e)
            {
                await AddAuditRecord(LoggableAction.Edit, accessGroupModel.Id, e.Message, accessGroupModel.Name);
                throw;
            }

            return RedirectToAction(nameof(Index));
        }
        else
        {
            // Invalid input does not redisplay the form. All error messages are joined with no
            // separator, audited, and the user is sent back to Index.
            var modelErrors = "";
            foreach (var modelState in ViewData.ModelState.Values)
            {
                foreach (var error in modelState.Errors)
                {
                    modelErrors += error.ErrorMessage;
                }
            }
            await AddAuditRecord(LoggableAction.Edit, accessGroupModel.Id, modelErrors, accessGroupModel.Name);
            return RedirectToAction(nameof(Index));
        }
    }

    [PermissionAuthorize(PermissionEnum.AccessGroups_Read)]
    public async Task<IActionResult> EditUserGroups(int id)
    {
        var groupDetails = await _accessGroupsService.GetGroupDetailsAsync(id);
        if (groupDetails is null)
            return NotFound();

        ViewBag.IsDisabled = !await CurrentUserHasPermissionAsync(PermissionEnum.AccessGroups_Edit);

        await AddAuditRecord(LoggableAction.Read, id, $"AccessGroup \"{groupDetails.AccessGroup.Name}\" was read", groupDetails.AccessGroup.Name);
        
        var vm = _mapper.Map<GroupSettingsViewModel>(groupDetails);
        return View(vm);
    }

    [PermissionAuthorize(PermissionEnum.AccessGroups_Edit)]
    public async Task<IActionResult> AddUserGroup(long id)
    {
        var accessGroup = await _accessGroupsService.FindAsync(id);
        if (accessGroup is null)
            return NotFound();

        // User groups already linked to this access group are left out of the choices.
        // GetAllAsync(false) yields pairs whose Key is the user group id and whose Value is its
        // display name.
        var bindedUserGroups = accessGroup.UserGroups.Select(p => p.Id).ToList();
        var availableUserGroups = (await _userGroupsService
            .GetAllAsync(false))
            .Where(w => !bindedUserGroups.Contains(w.Key)).Select(s => new SelectListItem
            {
                Value = s.Key.ToString(),
                Text = s.Value,
                Selected = false
            });

        // The roles list is only filled when the flag is on. Otherwise Roles stays unset on the
        // model and the view offers no role choice.
        var usePerUserGroupPermissions = await _featureManager.IsEnabledAsync("UserGroupToAccessGroupPermissions");

        if (usePerUserGroupPermissions)
        {
            var roles = (await _roleReadService.GetAllAsync()).Select(s => new SelectListItem
            {
                Value = s.Id,
                Text = s.Name,
                Selected = false
            });

            var model = new AccessGroupUserGroupCreateModel
            {
                AccessGroupId = accessGroup.Id,
                Name = accessGroup.Name,
                AvailableUserGroups = availableUserGroups,
                Roles = roles
            };

            return View(model);
        }
        else
        {
            var model = new AccessGroupUserGroupCreateModel
            {
                AccessGroupId = accessGroup.Id,
                Name = accessGroup.Name,
                AvailableUserGroups = availableUserGroups
            };

            return View(model);
        }
            
    }

    [PermissionAuthorize(PermissionEnum.AccessGroups_Edit)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> AddUserGroup(AccessGroupUserGroupCreateModel model)
    {
        // A UserGroupId of 0 means no user group was chosen, and is reported as a required-field
        // error.
        if (model.UserGroupId == 0)
        {
            ModelState.AddModelError(string.Empty, string.Format(ValidationMessages.RequiredAttribute, _localizer["UserGroup"]));
        }

        var usePerUserGroupPermissions = await _featureManager.IsEnabledAsync("UserGroupToAccessGroupPermissions");
        // With per-link roles enabled, Guid.Empty means no role was picked. With the flag off, the
        // RoleId is still passed on to the service as submitted.
        if (usePerUserGroupPermissions && model.RoleId == Guid.Empty)
        {
            ModelState.AddModelError(string.Empty, string.Format(ValidationMessages.RequiredAttribute, _localizer["Role"]));
        }

        if (ModelState.IsValid)
        {
            // User groups are fetched to put the group's display name into the audit text, looked
            // up by the submitted id.
            var userGroups = await _userGroupsService.GetAllAsync(false);

            await _accessGroupsService.AddAccessGroupUserGroupAsync(model.AccessGroupId, model.UserGroupId, model.RoleId);

            await AddAuditRecord(LoggableAction.Edit, model.AccessGroupId, $"Add user group: \"{userGroups[model.UserGroupId]}\"", model.Name);

            return RedirectToAction(nameof(EditUserGroups), new { id = model.AccessGroupId });
        }
        else
        {
            // On validation failure the user is redirected to the GET action, which rebuilds the
            // form from scratch for the same access group.
            return RedirectToAction(nameof(AddUserGroup), new { id = model.AccessGroupId });
        }
    }

    [ApiExplorerSettings(IgnoreApi = true)]
    [PermissionAuthorize(PermissionEnum.AccessGroups_Edit)]
    [Route("[controller]/[action]/{groupId}/{userGroupId}")]
    [HttpGet]
    public async Task<IActionResult> EditUserGroup(int groupId, int userGroupId)
    {
        var group = await _accessGroupsService.FindWithUserGroupsAsync(groupId);
        if (group is null)
            return NotFound();

        var userGroup = group.UserGroups.Find(f => f.Id == userGroupId);
        if (userGroup is null)
            return NotFound();

        var model = await PrepareUserGroupEditDataAsync(group, userGroup);
        return View(model);
    }

    [ApiExplorerSettings(IgnoreApi = true)]
    [PermissionAuthorize(PermissionEnum.AccessGroups_Edit)]
    [Route("[controller]/[action]/{groupId}/{userGroupId}")]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> EditUserGroup(int groupId, int userGroupId, AccessGroupUserGroupEditModel model)
    {
        if (model.UserGroupId == 0)
        {
            ModelState.AddModelError(string.Empty, string.Format(ValidationMessages.RequiredAttribute, _localizer["UserGroup"]));
        }

        var usePerUserGroupPermissions = await _featureManager.IsEnabledAsync("UserGroupToAccessGroupPermissions");
        if (usePerUserGroupPermissions && model.RoleId == Guid.Empty)
        {
            ModelState.AddModelError(string.Empty, string.Format(ValidationMessages.RequiredAttribute, _localizer["Role"]));
        }

        if (ModelState.IsValid)
        {
            await _accessGroupsService.EditUserGroupAsync(model.AccessGroupId, model.UserGroupId, model.RoleId);

            await AddAuditRecord(LoggableAction.Edit, model.AccessGroupId, string.Empty, model.Name);

            return RedirectToAction(nameof(EditUserGroups), new { id = model.AccessGroupId });
        }
        else
        {
            // The view is rebuilt from the route ids, while the submitted body carries its own
            // AccessGroupId. The null-forgiving operators assume that the group and the link still
            // exist.
            var group = await _accessGroupsService.FindWithUserGroupsAsync(groupId);
            var userGroup = group!.UserGroups.Find(f => f.Id == userGroupId);

            var viewModel = await PrepareUserGroupEditDataAsync(group, userGroup!);
            return View(viewModel);
        }
    }

    [ApiExplorerSettings(IgnoreApi = true)]
    [PermissionAuthorize(PermissionEnum.AccessGroups_Edit)]
    [Route("[controller]/[action]/{accessGroupId}/{userGroupId}")]
    [HttpGet]
    public async Task<IActionResult> DeleteUserGroup(int accessGroupId, int userGroupId)
    {
        var accessGroup = await _accessGroupsService.FindWithUserGroupsAsync(accessGroupId);
        if (accessGroup is null)
            return NotFound();

        var userGroup = accessGroup.UserGroups.Find(f => f.Id == userGroupId);
        if (userGroup is null)
            return NotFound();

        // The join record holds the role chosen for this link. It is only read in the flag-on
        // branch.
        var accessGroupUserGroup = accessGroup.AccessGroupToUserGroups.Find(f => f.AccessGroupId == accessGroupId && f.UserGroupId == userGroupId);

        var usePerUserGroupPermissions = await _featureManager.IsEnabledAsync("UserGroupToAccessGroupPermissions");

        if (usePerUserGroupPermissions)
        {
            var roles = await _roleReadService.GetAllAsync();
            var bindedRole = roles.FirstOrDefault(f => f.Id == accessGroupUserGroup!.RoleId.ToString());

            var model = new AccessGroupUserGroupDeleteModel
            {
                AccessGroupId = accessGroup.Id,
                Name = accessGroup.Name,
                UserGroupId = userGroupId,
                UserGroup = userGroup.Name,
                Role = bindedRole?.Name ?? String.Empty
            };

            return View(model);
        }
        else
        {
            var model = new AccessGroupUserGroupDeleteModel
            {
                AccessGroupId = accessGroup.Id,
                Name = accessGroup.Name,
                UserGroupId = userGroupId,
                UserGroup = userGroup.Name,
            };

            return View(model);
        }
    }

    [ApiExplorerSettings(IgnoreApi = true)]
    [PermissionAuthorize(PermissionEnum.AccessGroups_Edit)]
    [Route("[controller]/[action]/{groupId}/{userGroupId}")]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteUserGroup(AccessGroupUserGroupDeleteModel model)
    {
        if (model.AccessGroupId == 0)
            return NotFound();

        if (model.UserGroupId == 0)
            return NotFound();

        // The names are loaded before the deletion so the audit text can still name the removed
        // user group.
        var userGroups = await _userGroupsService.GetAllAsync(false);

        await _accessGroupsService.DeleteUserGroupAsync(model.AccessGroupId, model.UserGroupId);

        await AddAuditRecord(LoggableAction.Edit, model.AccessGroupId, $"Deleted user group: \"{userGroups[model.UserGroupId]}\".", model.Name);

        return RedirectToAction(nameof(EditUserGroups), new { id = model.AccessGroupId });
    }

    [PermissionAuthorize(PermissionEnum.AccessGroups_Edit)]
    public async Task<IActionResult> EditAgentGroups(int id)
    {
        var group = await _accessGroupsService.FindAsync(id);
        if (group is null)
            return NotFound();

        var addedAgentGroups = group.AgentGroups.Select(p => p.Id).ToList();

        var agentGroups = (await _agentGroupsService.GetAllAsync(null))
            .Select(p => new SelectListItem
            {
                Value = p.Id.ToString(),
                Text = p.Name,
                Selected = addedAgentGroups.Contains(p.Id)
            });

        var vm = new AccessGroupAgentGroupsViewModel
        {
            GroupId = group.Id,
            Name = group.Name,
            AgentGroups = agentGroups,
            SelectedAgentGroups = addedAgentGroups
        };

        return View(vm);
    }

    [PermissionAuthorize(PermissionEnum.AccessGroups_Edit)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> EditAgentGroups(AccessGroupAgentGroupsViewModel model)
    {
        if (ModelState.IsValid)
        {
            // When nothing is selected, the posted list can bind as null. It is replaced with an
            // empty list so the service always receives a collection.
            await _accessGroupsService.EditAgentGroupsAsync(model.GroupId, model.SelectedAgentGroups ?? new List<long>());

            await AddAuditRecord(LoggableAction.Edit, model.GroupId, string.Empty, string.Empty);

            // The id route value is passed along even though Index takes no parameter, so it shows
            // up as a query string value.
            return RedirectToAction(nameof(Index), new { id = model.GroupId });
        }
        else
        {
            return RedirectToAction(nameof(EditAgentGroups), new { id = model.GroupId });
        }
    }

    [PermissionAuthorize(PermissionEnum.AccessGroups_Delete)]
    public async Task<IActionResult> Delete(long id)
    {
        var accessGroup = await _accessGroupsService.FindAsync(id);
        if (accessGroup is null)
            return NotFound();

        var vm = _mapper.Map<AccessGroupViewModel>(accessGroup);

        return View(vm);
    }

    [PermissionAuthorize(PermissionEnum.AccessGroups_Delete)]
    [HttpPost, ActionName("Delete")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteConfirmed(long id)
    {
        var accessGroup = await _accessGroupsService.FindAsync(id);
        if (accessGroup is null)
            return NotFound();

        try
        {
            // The service reports dependencies instead of throwing. When any exist, the Delete
            // view is shown again with the dependency details and a localized message, and no
            // audit record is written.
            var accessGroupDeleteResult = await _accessGroupsService.DeleteAsync(id);

            if (accessGroupDeleteResult.HasAnyDependencies)
            {
                ViewBag.DependenciesResult = accessGroupDeleteResult;
                ViewBag.ErrorMessage = Localizer["DeleteAccessGroup"];

                return View("Delete", Mapper.Map<AccessGroupViewModel>(accessGroup));
            }

            await AddAuditRecord(LoggableAction.Delete, accessGroup.Id, "AccessGroup has been deleted", accessGroup.Name);

            return RedirectToAction(nameof(Index));
        }
        catch (Exception e)
        {
            await AddAuditRecord(LoggableAction.Delete, accessGroup.Id, e.Message, accessGroup.Name);

            return View(nameof(Index));
        }
    }

    /// <summary>
    /// Builds the edit view model for one link. With the flag on, the role list marks as selected
    /// the role whose string Id equals the link's RoleId formatted with Guid.ToString(), the
    /// lower-case hyphenated form. A role Id stored in another format would not be marked. The link
    /// is assumed to exist, since its RoleId is read without a null check.
    /// </summary>
    private async Task<AccessGroupUserGroupEditModel> PrepareUserGroupEditDataAsync(AccessGroup accessGroup, UserGroup userGroup)
    {
        var accessGroupUserGroup = accessGroup.AccessGroupToUserGroups.Find(f => f.AccessGroupId == accessGroup.Id && f.UserGroupId == userGroup.Id);
        var usePerUserGroupPermissions = await _featureManager.IsEnabledAsync("UserGroupToAccessGroupPermissions");

        if (usePerUserGroupPermissions)
        {
            var roles = (await _roleReadService.GetAllAsync()).Select(s => new SelectListItem
            {
                Value = s.Id,
                Text = s.Name,
                Selected = s.Id == accessGroupUserGroup.RoleId.ToString()
            });

            return new AccessGroupUserGroupEditModel
            {
                AccessGroupId = accessGroup.Id,
                Name = accessGroup.Name,
                UserGroupId = userGroup!.Id,
                UserGroup = userGroup.Name,
                RoleId = accessGroupUserGroup.RoleId,
                Roles = roles
            };
        }
        else
        {
            return new AccessGroupUserGroupEditModel
            {
                AccessGroupId = accessGroup.Id,
                Name = accessGroup.Name,
                UserGroupId = userGroup!.Id,
                UserGroup = userGroup.Name,
            };
        }
    }
}
