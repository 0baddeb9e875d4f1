/*
 * Manages roles and the permissions attached to them, which are stored as claims of type
 * "RolePermission" on each role. CreateRoleInputModel builds a two-level dictionary for the Create
 * and Edit views: permission object, then permission name, then whether it is assigned. The POST
 * actions flatten that dictionary back into name/flag pairs. Create grants the ticked pairs, and
 * Edit compares them with the role's stored claims. Every state change writes an audit record.
 * Edit also refreshes the cached data of users in the role, and the two fixed roles and the admin
 * role are guarded against editing or deletion.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using FluentValidation;
using FluentValidation.AspNetCore;
using Master.Models.Roles;
using Master.Models.InputModels;
using Master.Shared;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Microsoft.FeatureManagement;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions;
using Role = EVVIVIO.Master.Common.UserAuth.MasterAppRole;

namespace Master.Controllers
{
    /// <summary>
    /// Section and ControllerName are overridden so the shared tabulator base can resolve this
    /// area. All services not stored as fields here are handed to that base.
    /// </summary>
    public class RolesController : AbstractTabulatorController
    {
        private readonly IRoleReadService _roleReadService;
        private readonly IRoleWriteService _roleWriteService;
        private readonly IUserReadService _userReadService;
        private readonly IRoleListService _roleListService;
        private readonly IRolesService _rolesService;
        private readonly IMasterUserCacheService _masterUserCacheService;
        private readonly IFeatureManager _featureManager;
        private readonly IValidator<RoleInputModel> _roleInputModelValidator;

        protected override Sections Section => Sections.Roles;

        [BindProperty]
        public InputModel Input { get; set; }

        protected override string ControllerName => "Roles";

        public RolesController(
            IRoleReadService roleReadService,
            IRoleWriteService roleWriteService,
            IAuditService auditService,
            ISettingsService settingsService,
            IStringLocalizer<RolesController> localizer,
            IStringLocalizer<SharedResource> sharedLocalizer,
            IUserReadService userReadService,
            IMasterUser user,
            IMasterUserCacheService masterUserCacheService,
            IFeatureManager featureManager,
            IRoleListService roleListService,
            IRolesService rolesService,
            IMapper mapper,
            IAccessGroupsService accessGroupsService,
            IValidator<RoleInputModel> roleInputModelValidator
        ) : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
        {
            _roleReadService = roleReadService;
            _roleWriteService = roleWriteService;
            _userReadService = userReadService;
            _featureManager = featureManager;
            _roleListService = roleListService;
            _rolesService = rolesService;
            _masterUserCacheService = masterUserCacheService;
            _roleInputModelValidator = roleInputModelValidator;
        }

        [PermissionAuthorize(PermissionEnum.RolePermissionsRead)]
        public async Task<IActionResult> Index(int filterSetId = 0)
        {
            await AddAuditRecord(LoggableAction.Read);
            // The page is rendered with an empty row set. The actual rows come from List, which
            // the page posts to with filters, sorters and paging values.
            IndexViewModel<RolesListItem> vm = PrepareVM(new List<RolesListItem>().AsQueryable());
            return View(vm);
        }

        [PermissionAuthorize(PermissionEnum.RolePermissionsRead)]
        [HttpPost]
        public async Task<RoleListResponse> List(RoleListRequest request)
        {
            // Skip and Take are forwarded to the list service. The response also carries the total
            // count, the requested page size and the current maintenance-mode flag.
            var result = await _roleListService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);
            return new RoleListResponse(result.Items, result.Total, request.Size, (await _settingsService.GetMaintenanceModeAsync()).IsMaintenanceModeActivated());
        }

        [PermissionAuthorize(PermissionEnum.AdminExportRead)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(RoleListRequest request, CancellationToken cancellationToken)
        {
            await AddAuditRecord(LoggableAction.Read, null, $"Roles - export to CSV");

            // The effective export limit caps how many rows are streamed into the file.
            var maxRows = await GetEffectiveCsvExportLimitAsync();

            // Headers are appended before any row is streamed, because response headers cannot
            // change once the body has started. For the same reason the action ends with an
            // EmptyResult instead of a view.
            Response.Headers.Append("Content-Disposition", "attachment; filename=roles.csv");
            Response.Headers.Append("Content-Type", "text/csv");

            // Each CSV row has two columns, the role name and its normalized name.
            await StreamCsvResponseAsync(_roleListService.StreamAsync(request.FiltersSet, request.Sorters), cancellationToken, maxRows,
                r => r.Name,
                r => r.NormalizedName
            );

            return new EmptyResult();
        }

        [PermissionAuthorize(PermissionEnum.RolePermissionsCreate)]
        public async Task<IActionResult> Create()
        {
            var vm = await CreateRoleInputModel();
            return View(vm);
        }

        [PermissionAuthorize(PermissionEnum.RolePermissionsCreate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(RoleInputModel roleInputModel)
        {
            // Failed validation puts the errors into ModelState and re-renders the form with the
            // posted values, so nothing is created.
            var validationResult = await _roleInputModelValidator.ValidateAsync(roleInputModel);
            if (!validationResult.IsValid)
            {
                validationResult.AddToModelState(ModelState);
                return View(roleInputModel);
            }

            // Name uniqueness is checked before creating, and a duplicate name returns the form
            // with a localized error.
            var role = await _roleReadService.FindByNameAsync(roleInputModel.Role.Name);
            if (role != null)
            {
                ModelState.AddModelError(string.Empty, Localizer["RoleExistsError"]);
                return View(roleInputModel);
            }

            // The new role is built from its name alone. It is then read back by name so that the
            // stored Id is available for attaching claims and writing audit records.
            var result = await _roleWriteService.CreateAsync(new Role(roleInputModel.Role.Name));
            if (result.Succeeded)
            {
                role = await _roleReadService.FindByNameAsync(roleInputModel.Role.Name);

                // The grouped form data is merged into one flat dictionary. For example, {"Users":
                // {"UsersRead": true, "UsersCreate": false}} becomes {"UsersRead": true,
                // "UsersCreate": false}. ToDictionary throws if the same permission name appears
                // under two objects.
                var permissions = roleInputModel.Permissions.SelectMany(objectWithPermissions => objectWithPermissions.Value).ToDictionary(k => k.Key, k => k.Value);
                foreach (var permission in permissions)
                {
                    // Only ticked permissions become claims, and each grant gets its own audit
                    // record.
                    if (permission.Value)
                    {
                        await _roleWriteService.AddClaimAsync(role.Id, new Claim("RolePermission", permission.Key));
                        await AddAuditRecord(LoggableAction.Create, role.Id, $"\"{permission.Key}\" permission has been granted.", permission.Key);
                    }
                }

                // Any granted permission whose name starts with "Admin" and ends with "Read" also
                // grants AdministrationOneWayRead, so that claim never has to be ticked by hand.
                // It is added after the loop, and only when the form did not tick AdministrationOneWayRead
                // itself, so the role holds that claim once.
                var hasAnyAdministrationOneWayPermissions = !permissions.Where(p => p.Key == PermissionEnum.AdministrationOneWayRead.ToString() && p.Value == true).Any()
                                                            && permissions.Where(w => w.Value && w.Key.StartsWith("Admin") && w.Key.EndsWith("Read")).Any();
                if (hasAnyAdministrationOneWayPermissions)
                {
                    await _roleWriteService.AddClaimAsync(role.Id, new Claim("RolePermission", PermissionEnum.AdministrationOneWayRead.ToString()));
                    await AddAuditRecord(LoggableAction.Create, role.Id, $"\"{PermissionEnum.AdministrationOneWayRead}\" permission has been granted.", PermissionEnum.AdministrationOneWayRead.ToString());
                }

                // The role-created audit record is written after all permission grants have been
                // added.
                await AddAuditRecord(LoggableAction.Create, role.Id, "Role has been created", role.Name);

                return RedirectToAction(nameof(Index));
            }

            return View(roleInputModel);
        }

        [PermissionAuthorize(PermissionEnum.RolePermissionsRead)]
        public async Task<IActionResult> Edit(string id)
        {
            // A missing or empty id returns 404 before any lookup is made.
            if (string.IsNullOrEmpty(id))
            {
                return NotFound();
            }
            var role = await _roleReadService.FindByIdAsync(id);
            if (role == null)
            {
                return NotFound();
            }

            var roleInputModel = await CreateRoleInputModel(role);
            var canEdit = await CurrentUserHasPermissionAsync(PermissionEnum.RolePermissionsUpdate);
            // The form is shown read-only when the user lacks update permission or the role is one
            // of the two fixed roles. The check compares the upper-case normalized name.
            ViewBag.IsDisabled = !canEdit || roleInputModel.Role.NormalizedName == "DEVELOPER" || roleInputModel.Role.NormalizedName == "BUSINESS ANALYST";

            // Opening a role for editing is itself audited as a read.
            await AddAuditRecord(LoggableAction.Read, role.Id, $"Role \"{role.Name}\" was read", role.Name);

            return View(roleInputModel);
        }

        [PermissionAuthorize(PermissionEnum.RolePermissionsUpdate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(RoleInputModel roleInputModel)
        {
            var validationResult = await _roleInputModelValidator.ValidateAsync(roleInputModel);
            if (!validationResult.IsValid)
            {
                validationResult.AddToModelState(ModelState);
                // The read-only flag is recomputed here because the re-rendered view needs
                // ViewBag.IsDisabled again.
                var canEdit = await CurrentUserHasPermissionAsync(PermissionEnum.RolePermissionsUpdate);
                ViewBag.IsDisabled = !canEdit || roleInputModel.Role.NormalizedName == "DEVELOPER" || roleInputModel.Role.NormalizedName == "BUSINESS ANALYST";
                return View(roleInputModel);
            }

            var sourceRole = roleInputModel.Role;
            // The role to change is looked up by the posted Id, not by name, so a rename still
            // finds the stored role.
            var targetRole = await _roleReadService.FindByIdAsync(sourceRole.Id);
            if (targetRole == null)
            {
                return NotFound();
            }

            // This check compares the stored Name with exact casing and rejects posts for the two
            // fixed roles even if the form was not disabled.
            if (targetRole.Name == "Developer" || targetRole.Name == "Business analyst")
            {
                ModelState.AddModelError(string.Empty, Localizer["RoleIsReadOnly"]);
                return View(roleInputModel);
            }

            // The rename is applied before claims change. A failed UpdateAsync result stops the
            // edit before any claim changes.
            targetRole.Name = sourceRole.Name;

            // If the update fails, each error description becomes a form-level error and the edit
            // stops.
            var updateResult = await _roleWriteService.UpdateAsync(targetRole);
            if (!updateResult.Succeeded)
            {
                foreach (var error in updateResult.Errors)
                {
                    ModelState.AddModelError(string.Empty, error.Description);
                }
                return View(roleInputModel);
            }

            // sourceRole.Id equals targetRole.Id at this point because targetRole was found by it.
            // Only RolePermission claims take part in the comparison.
            var claims = await _roleReadService.GetClaimsAsync(sourceRole.Id);
            var roleClaims = claims.Where(w => w.Type == "RolePermission").ToList();
            var permissions = roleInputModel.Permissions.SelectMany(objectWithPermissions => objectWithPermissions.Value).ToDictionary(k => k.Key, k => k.Value);

            // Each posted permission is compared with the stored claims. A ticked permission with
            // no claim is added, and an unticked permission that has a claim is removed. Stored
            // claims whose names are not in the form stay untouched. For example, if the role
            // stores "UsersRead" and the form sends UsersRead=false and UsersCreate=true,
            // UsersRead is removed and UsersCreate is added.
            foreach (var permission in permissions)
            {
                var claim = roleClaims.FirstOrDefault(f => f.Value == permission.Key);
                if (claim == null && permission.Value)
                {
                    await _roleWriteService.AddClaimAsync(targetRole.Id, new Claim("RolePermission", permission.Key));
                    await AddAuditRecord(LoggableAction.Update, sourceRole.Id, $"Role has been updated. \"{permission.Key}\" permission has been granted.", permission.Key);
                }

                if (claim != null && !permission.Value)
                {
                    await _roleWriteService.RemoveClaimAsync(targetRole.Id, claim);
                    await AddAuditRecord(LoggableAction.Update, sourceRole.Id, $"Role has been updated. \"{permission.Key}\" permission has been denied.", permission.Key);
                }
            }

            // This rule matches the one in Create. If the form carries AdministrationOneWayRead
            // unticked while any other Admin...Read permission is ticked, the loop above removes
            // its claim and this block grants it again, so the role ends up holding it.
            var hasAnyAdministrationOneWayPermissions = !permissions.Where(p => p.Key == PermissionEnum.AdministrationOneWayRead.ToString() && p.Value == true).Any()
                                                        && permissions.Where(w => w.Value && w.Key.StartsWith("Admin") && w.Key.EndsWith("Read")).Any();
            if (hasAnyAdministrationOneWayPermissions)
            {
                await _roleWriteService.AddClaimAsync(targetRole.Id, new Claim("RolePermission", PermissionEnum.AdministrationOneWayRead.ToString()));
                await AddAuditRecord(LoggableAction.Update, sourceRole.Id, $"Role has been updated. \"{PermissionEnum.AdministrationOneWayRead}\" permission has been granted.", PermissionEnum.AdministrationOneWayRead.ToString());
            }

            // The users who depend on this role are looked up and their cached entries refreshed
            // only after all claim changes, so the cache reflects the final permission set.
            var usersInRole = await _rolesService.GetDependentUserIdsAsync(targetRole.Id);
            await _masterUserCacheService.UpdateAsync(usersInRole);
            await AddAuditRecord(LoggableAction.Update, sourceRole.Id, "Role has been updated", sourceRole.Name);

            return RedirectToAction(nameof(Index));
        }

        [PermissionAuthorize(PermissionEnum.RolePermissionsDelete)]
        public async Task<IActionResult> Delete(string id)
        {
            // Only a role that exists and is not ADMIN reaches the confirmation view.
            var role = await _roleReadService.FindByIdAsync(id);
            if (role == null)
            {
                return NotFound();
            }
            // The admin role can never reach the delete confirmation page. DeleteConfirmed
            // repeats this check.
            if (role.NormalizedName == "ADMIN")
            {
                return Forbid();
            }

            return View(role);
        }

        [PermissionAuthorize(PermissionEnum.RolePermissionsDelete)]
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteConfirmed(string id)
        {
            // An id that no longer matches a role is not an error, and the user is sent back to
            // the list.
            var role = await _roleReadService.FindByIdAsync(id);
            if (role != null)
            {
                if (role.NormalizedName == "ADMIN")
                {
                    return Forbid();
                }

                // Check if role is assigned to any users
                var relatedUsers = await _userReadService.GetUsersInRoleAsync(role.Name);

                // Check if role is assigned to access group users
                var accessGroupUserRoleRelations = await _rolesService.GetDependentAccessGroupUserGroupRelationsAsync(id);
                // ModelState is cleared so that only the two dependency checks below decide
                // whether deletion is blocked. Both checks add their errors before returning, so
                // the user sees every blocking dependency at once.
                ModelState.Clear();

                if (relatedUsers.Any())
                {
                    // The error lists the user names of every user still holding the role.
                    ModelState.AddModelError(string.Empty, $"{Localizer["RoleHasRelatedUsersError"]}: {string.Join(", ", relatedUsers.Select(u => u.UserName).ToArray())}");
                }

                if (accessGroupUserRoleRelations.Any())
                {
                    // Each dependency is shown as a localized access-group and user-group pair,
                    // taken from the key and value of each returned relation.
                    ModelState.AddModelError(string.Empty, $"{Localizer["RoleHasDependentAccessGroupUserGroupRelationsError"]}: {string.Join(", ", accessGroupUserRoleRelations.Select(s => $"{Localizer["AccessGroup"]}: {s.Key} - {Localizer["UserGroup"]}: {s.Value}").ToArray())}");
                }

                if (!ModelState.IsValid)
                {
                    return View(role);
                }

                // Deletion and its audit record happen only when neither check added an error.
                await _roleWriteService.DeleteAsync(role);
                await AddAuditRecord(LoggableAction.Delete, role.Id, "Role has been deleted", role.Name);
            }

            return RedirectToAction(nameof(Index));
        }

        /// <summary>
        /// Builds the permission grid for the Create and Edit views. With no role, every permission
        /// is unassigned and the model carries a new empty role.
        /// </summary>
        private async Task<RoleInputModel> CreateRoleInputModel(Role role = null)
        {
            var permissionObjects = Enum.GetValues(typeof(PermissionObjectEnum)).Cast<PermissionObjectEnum>().Select(p => p.ToString()).ToList();
            var permissionNames = Enum.GetValues(typeof(PermissionEnum)).Cast<PermissionEnum>().Select(p => p.ToString()).ToList();

            // When the "Idp" feature is off, every permission object and permission name that
            // starts with "Idp" is removed, so those permissions never appear on the form.
            var isIdpModuleEnabled = await _featureManager.IsEnabledAsync("Idp");
            if (!isIdpModuleEnabled)
            {
                permissionObjects.RemoveAll(r => r.StartsWith("Idp"));
                permissionNames.RemoveAll(r => r.StartsWith("Idp"));
            }

            var permissions = new List<(string Name, bool Assigned)>();
            List<Claim> roleClaims;
            if (role != null)
            {
                var claims = await _roleReadService.GetClaimsAsync(role.Id);
                roleClaims = claims.Where(w => w.Type == "RolePermission").ToList();
            }
            else
            {
                roleClaims = null;
            }

            foreach (var permissionName in permissionNames)
            {
                // For a new role, roleClaims is null and every permission is marked unassigned.
                // Otherwise a permission counts as assigned when a RolePermission claim has its
                // exact name.
                var assigned = roleClaims?.Exists(r => r.Value == permissionName) ?? false;
                permissions.Add((permissionName, assigned));
            }

            // Grouping role permission objects
            var permissionsGrouped = new Dictionary<string, Dictionary<string, bool>>();
            foreach (var permissionObject in permissionObjects)
            {
                var permissionsAssigned = new Dictionary<string, bool>();
                foreach (var permissionTuple in permissions)
                {
                    // A permission belongs to an object only if its name is the object name
                    // followed by one of five verbs. For example, object "Users" collects
                    // "UsersRead" and "UsersDelete". Permission names that fit no object under
                    // this rule are left out of the model.
                    if (
                        permissionTuple.Name == permissionObject + "Create"
                        || permissionTuple.Name == permissionObject + "Read"
                        || permissionTuple.Name == permissionObject + "Update"
                        || permissionTuple.Name == permissionObject + "Delete"
                        || permissionTuple.Name == permissionObject + "Execute"

                    )
                    {
                        permissionsAssigned.Add(permissionTuple.Name, permissionTuple.Assigned);
                    }
                }

                // Every object gets an entry, even one whose inner dictionary is empty.
                permissionsGrouped.Add(permissionObject, permissionsAssigned);
            }

            var model = new RoleInputModel()
            {
                Role = role != null ? role : new Role(),
                Permissions = permissionsGrouped,
            };

            return model;
        }
    }
}
