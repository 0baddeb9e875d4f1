/*
 * Serves the pages and JSON endpoints for listing, creating, editing and deleting user groups,
 * each guarded by a view, create, edit or delete permission. Grid rows come from the service
 * through List, while form pages get users for assignment, the Active Directory availability flag
 * and the minimum AD filter length. Successful create, edit and delete posts write an audit record
 * after the service call and then redirect to Index. Directory group lookups choose between the
 * LDAP and AD providers on each request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Master.Models.Tasks.Request;
using Master.Models.Tasks.Response;
using Master.Shared;
using Master.Services.Extensions;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Infrastructure.UserAuth;

namespace Master.Controllers
{

    [Authorize]
    public class UserGroupsController : AbstractTabulatorController
    {
        private readonly IUserGroupsService _userGroupsService;
        private readonly ILogger<UserGroupsController> _logger;
        private readonly IFiltersService _filtersService;
        /// <summary>
        /// Both directory providers are injected; GetAdGroups uses the LDAP one when it reports
        /// itself enabled, otherwise this AD one.
        /// </summary>
        private readonly LdapProvider _ldapProvider;
        private readonly ActiveDirectoryProvider _adProvider;
        private readonly IActiveDirectorySettingsService _activeDirectorySettingsService;

        /// <summary>
        /// Tells the base tabulator controller which section this controller belongs to.
        /// </summary>
        protected override Sections Section => Sections.UserGroups;

        public UserGroupsController(
           IUserGroupsService userGroupsService,
           IActiveDirectorySettingsService activeDirectorySettingsService,
           ActiveDirectoryProvider adProvider,
           LdapProvider ldapProvider,
           IStringLocalizer<SharedResource> localizer,
           IStringLocalizer<SharedResource> sharedLocalizer,
           IAuditService auditService,
           ISettingsService settingsService,
           ILogger<UserGroupsController> logger,
           IMapper mapper,
           IMasterUser user,
           IAccessGroupsService accessGroupsService,
           IFiltersService filtersService)
            : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
        {
            _userGroupsService = userGroupsService;
            _logger = logger;
            _filtersService = filtersService;
            _ldapProvider = ldapProvider;
            _adProvider = adProvider;
            _activeDirectorySettingsService = activeDirectorySettingsService;
        }

        [PermissionAuthorize(PermissionEnum.USERGROUPS_VIEW)]
        public async Task<IActionResult> Index()
        {
            // The two empty strings pass no description and no entity name, since opening the page
            // concerns no particular group.
            await AddAuditRecord(LoggableAction.OpenPage, null, "", "");
            // The view model is built from an empty query, so the page renders without rows and
            // the grid fills itself through the List action.
            return View(PrepareVM(new List<UserGroupListItem>().AsQueryable()));
        }

        [PermissionAuthorize(PermissionEnum.USERGROUPS_VIEW)]
        [HttpPost]
        public async Task<UserGroupsListResponse> List(UserGroupsListRequest request)
        {
            try
            {
                // The client's time zone offset is passed to the service so date values can be
                // filtered and shown in the user's local time.
                var timeZoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;
                var result = await _userGroupsService.ListAsync(request.FiltersSet, request.Sorters, timeZoneOffset, request.Skip, request.Take);
                // The total count and the requested page size go back with the items so the grid
                // can work out how many pages there are.
                return new UserGroupsListResponse(result.Items, result.Total, request.Size);
            }
            catch (Exception ex)
            {
                // The full exception text is logged and the same exception is rethrown, so the
                // caller still gets the failure.
                _logger.LogError(ex.ToString());
                throw;
            }
        }

        [PermissionAuthorize(PermissionEnum.USERGROUPS_CREATE)]
        public async Task<IActionResult> Create()
        {
            // The stored setting is converted with ToInt so the form can enforce how many
            // characters must be typed before directory groups are searched.
            var adMinLength = await _settingsService.GetSettingAsync(SettingType.AdMinimumFilterLength);
            var model = new UserGroupViewModelCreate
            {
                AssignableUsers = await FetchAvailableUsers(null, null),
                Name = string.Empty,
                IsActiveDirectoryAvailable = await _activeDirectorySettingsService.IsADEnabled(),
                AdMinLength = adMinLength.ToInt()
            };
            return View(model);
        }

        [HttpPost]
        [PermissionAuthorize(PermissionEnum.USERGROUPS_CREATE)]
        public async Task<IActionResult> Create(UserGroupViewModelCreate model)
        {
            // An invalid post renders the submitted model again without saving and without an
            // audit record.
            if (!ModelState.IsValid)
            {
                return View(model);
            }
            // The audit record uses the Id the service assigned to the new group, so it has to be
            // written after CreateAsync returns.
            UserGroup entity = await _userGroupsService.CreateAsync(Mapper.Map<UserGroup>(model));
            await AddAuditRecord(LoggableAction.Create, entity.Id, "Create new user group: \"" + model.Name + "\"", entity.Name);
            return RedirectToAction("Index");
        }

        [PermissionAuthorize(PermissionEnum.USERGROUPS_EDIT)]
        public async Task<IActionResult> Edit(int id)
        {
            var entity = await _userGroupsService.GetByIdAsync(id);
            if (entity == null)
            {
                return NotFound();
            }

            var model = Mapper.Map<UserGroupViewModelEdit>(entity);
            // The AD flag and the user list are not part of the stored entity, so they are loaded
            // again each time the form is shown.
            model.IsActiveDirectoryAvailable = await _activeDirectorySettingsService.IsADEnabled();
            model.AssignableUsers = await FetchAvailableUsers(null, null);
            Setting adMinLengthSetting = await _settingsService.GetSettingAsync(SettingType.AdMinimumFilterLength);
            model.AdMinLength = adMinLengthSetting.ToInt();
            return View(model);
        }

        [HttpPost]
        [PermissionAuthorize(PermissionEnum.USERGROUPS_EDIT)]
        public async Task<IActionResult> Edit(UserGroupViewModelEdit model)
        {
            if (!ModelState.IsValid)
            {
                // The AD flag is filled in again so the redisplayed form shows the same directory
                // controls as on first load.
                model.IsActiveDirectoryAvailable = await _activeDirectorySettingsService.IsADEnabled();
                return View(model);
            }
            await _userGroupsService.UpdateAsync(Mapper.Map<UserGroup>(model));
            // The group is read back after the update, and the audit message is chosen by whether
            // the stored name equals the submitted name.
            var entity = await _userGroupsService.GetByIdAsync(model.Id);
            if (entity.Name != model.Name)
            {
                await AddAuditRecord(LoggableAction.Edit, model.Id, "User group has been edited. Deleted groups: \"" + entity.Name + "\"", model.Name);
            }
            else
            {
                await AddAuditRecord(LoggableAction.Edit, model.Id, "User group has been edited.", model.Name);
            }
            return RedirectToAction("Index");
        }

        [HttpGet]
        [PermissionAuthorize(PermissionEnum.USERGROUPS_DELETE)]
        public async Task<IActionResult> Delete(int id)
        {
            var entity = await _userGroupsService.GetByIdAsync(id);
            UserGroupViewModelDelete model = Mapper.Map<UserGroupViewModelDelete>(entity);
            return View(model);
        }

        [HttpPost]
        [PermissionAuthorize(PermissionEnum.USERGROUPS_DELETE)]
        public async Task<IActionResult> Delete(UserGroupViewModelDelete model)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }
            // The audit record takes its Id and name from the posted model, not from a reload,
            // because the group is already removed at this point.
            await _userGroupsService.DeleteAsync(model.Id);
            await AddAuditRecord(LoggableAction.Remove, model.Id, "Deleted user group: \"" + model.Name + "\"", "");
            return RedirectToAction("Index");
        }

        [HttpGet]
        [PermissionAuthorize(PermissionEnum.USERGROUPS_VIEW)]
        public async Task<JsonResult> GetAdGroups(string? filter = null)
        {
            // When AD is disabled the endpoint answers with a JSON null instead of an error, so
            // the client can treat it as "no groups".
            if (!await _activeDirectorySettingsService.IsADEnabled())
            {
                return new JsonResult(null);
            }

            // The LDAP provider wins whenever it is enabled; the AD provider is used only as the
            // fallback.
            var adProvider = await _ldapProvider.IsEnabledAsync() ? (IAdProvider)_ldapProvider : _adProvider;
            // The filter is passed on unchanged, including when it is null.
            var result = await adProvider.GetAdGroupsAsync(filter);
            return new JsonResult(result);
        }

        private async Task<List<SelectListItem>> FetchAvailableUsers(string? searchTerm, string? id)
        {
            List<TextIdTitlePair>? users = await _filtersService.ListUserAsync(searchTerm, id);
            // Each user becomes a dropdown option whose shown text is the title and whose value is
            // the id.
            return users.Select(u => new SelectListItem(u.Title, u.Id)).ToList();
        }
    }
}
