/*
 * Serves the user administration area: the user list and its CSV export, creating users (regular
 * and Active Directory–only), editing, deleting, changing passwords, profile and settings pages,
 * and issuing personal access tokens. List and ExportToCsv first fill the per-instance role and
 * group maps through InitUsersData, then pass all users and the role map to the admin service,
 * which filters, sorts and pages them. The Create, Edit and Profile POST actions rebuild the
 * view-only lists on the posted model and merge FluentValidation errors into ModelState. They then
 * write the identity record and apply roles, groups and external logins (Active Directory,
 * Kerberos, OpenID) one step at a time, redisplaying the form at the first failure. The
 * UserEditPage cookie, set by the Edit and Profile GET actions, later decides who may change a
 * password and where ChangePassword redirects. Most outcomes, successful or failed, are written to
 * the audit log through AddAuditRecord.
 */
using System.Runtime.InteropServices;
using AutoMapper;
using FluentValidation;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OAuth;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Localization;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using Master.Models.IdentityModel;
using Master.Services.Presentation;
using Master.Services.Extensions;
using Master.Shared;
using Microsoft.Extensions.Logging;
using PasswordGenerator;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterUser;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Infrastructure.UserAuth;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Common.ViewModels;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.NuGetServer.Core.Services;
using Master.Models.InputModels;
using Master.Models.Tasks.Request;
using Master.Models.Tasks.Response;
using Master.UserAuth.Permissions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;

namespace Master.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user. Most actions also carry a PermissionAuthorize
    /// attribute; GetADUsersJson and GetADUsers rely on this class-level check alone.
    /// </summary>
    [Authorize]
    public class AdminController : AbstractTabulatorController, IPresentationController
    {
        private readonly IRoleReadService _roleReadService;
        private readonly IUserReadService _userReadService;
        private readonly IUserWriteService _userWriteService;
        private readonly IAppAuthenticationService _appAuthService;
        private readonly IClaimService _claimService;
        private readonly IUsersService _usersService;
        private readonly IAdminHistoryListService _adminHistory;
        private readonly IUserGroupsService _userGroupsService;
        private readonly IAdminService _adminService;
        private readonly IStringLocalizer<AdminController> _localizer;
        private readonly ILogger<AdminController> _logger;
        private readonly IAuthenticationSchemeProvider _authSchemeProvider;
        private readonly SecurityConfiguration _securityConfiguration;
        private readonly LdapProvider _ldapProvider;
        private readonly ActiveDirectoryProvider _adProvider;
        private readonly IActiveDirectorySettingsService _activeDirectorySettingsService;
        private readonly IEmployeeCardService _employeeCardService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IUserActivityService _userActivityService;
        /// <summary>
        /// The signed-in user as seen by the permission checks in CheckPasswordChangePremissions
        /// (IsAdmin, Id, HasPermissionAsync).
        /// </summary>
        private readonly IMasterUser _user;
        private readonly IMasterUserCacheService _masterUserCacheService;
        /// <summary>
        /// One validator serves both InputModel and InputModelAD through their shared IUserModel
        /// interface, so Create and CreateAD apply the same creation rules.
        /// </summary>
        private readonly IValidator<IUserModel> _userCreateValidator;
        private readonly IValidator<UserEditModel> _userEditValidator;
        private readonly IValidator<UserEditFromProfileModel> _userProfileValidator;
        private readonly IAuthService _authService;
        private readonly ISignInStateService _signInStateService;
        private readonly IPersonalAccessTokenService _patService;
        /// <summary>
        /// Decides the Active/Blocked status everywhere in this controller. A user counts as Active
        /// only when lockout is disabled and any temporary lockout has expired.
        /// </summary>
        private readonly ILockOutManager _lockOutManager;
        /// <summary>
        /// InitUsersData fills this with the localized labels for Active and Blocked, in that
        /// order.
        /// </summary>
        private readonly List<KeyValuePair<UserStatus, string>> _userStatuses = new();

        protected override Sections Section => 0;
        protected override string ControllerName => "Admin";

        /// <summary>
        /// Because the property is expression-bodied, a new list with freshly localized labels is
        /// built on every read. Only UserName and Status carry a FullName. The Status entry maps
        /// the LockoutEnabled field to the UserStatus names, localized in enum declaration order,
        /// so each label's position matches its enum member.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields => [
            new FilterTypeDescription
            {
                DisplayName = _localizer["UserName"],
                FullName = "UserName",
                TypeName = "String",
            },
            new FilterTypeDescription { DisplayName = _localizer["Roles"] },
            new FilterTypeDescription { DisplayName = _localizer["AccessGroupId"] },
            new FilterTypeDescription
            {
                DisplayName = _localizer["Status"],
                FullName = "LockoutEnabled",
                TypeName = "Enum",
                EnumNames = Enum.GetNames(typeof(UserStatus)).Select(s => _localizer[s].Value).ToArray()
            },
            new FilterTypeDescription { DisplayName = _localizer["DepartmentId"], TypeName = "String" },
            new FilterTypeDescription { DisplayName = _localizer["DepartmentName"], TypeName = "String" },
            new FilterTypeDescription { DisplayName = _localizer["EmployeeId"], TypeName = "String" },
            new FilterTypeDescription { DisplayName = _localizer["EmployeeFullName"], TypeName = "String" },
            new FilterTypeDescription { DisplayName = _localizer["ActiveDirectoryAuthentication"] },
        ];

        /// <summary>
        /// Maps user id to that user's role names. InitUsersData fills it, and List and ExportToCsv
        /// pass it to _adminService.ListAsync together with the full user list.
        /// </summary>
        private readonly Dictionary<string, IList<string>> _rolesOfUsers = new();

        /// <summary>
        /// Maps user id to that user's group entries. Users missing from GetAllUsersGroupsAsync get
        /// an empty list instead of no key.
        /// </summary>
        private readonly Dictionary<string, IList<string>> _groupsOfUsers = new();

        /// <summary>
        /// Stores the injected services. The localizer, shared localizer, audit, settings, current
        /// user, mapper and access-group services are also passed to the base constructor. Several
        /// (localizer, user) are both kept here and handed to the base.
        /// </summary>
        public AdminController(
            IRoleReadService roleReadService,
            IUserReadService userReadService,
            IUserWriteService userWriteService,
            IAppAuthenticationService appAuthService,
            IClaimService claimService,
            IAuditService auditService,
            IStringLocalizer<AdminController> localizer,
            IStringLocalizer<SharedResource> sharedLocalizer,
            ILogger<AdminController> logger,
            IAuthenticationSchemeProvider authSchemeProvider,
            SecurityConfiguration securityConfiguration,
            ActiveDirectoryProvider adProvider,
            LdapProvider ldapProvider,
            IActiveDirectorySettingsService activeDirectorySettingsService,
            IUsersService usersService,
            IUserGroupsService userGroupsService,
            IAdminService adminService,
            IMasterUser user,
            IMasterUserCacheService masterUserCacheService,
            IEmployeeCardService employeeCardService,
            ISettingsService settingsService,
            IAdminHistoryListService adminHistory,
            IUserSettingsService userSettingsService,
            IUserActivityService userActivityService,
            IMapper mapper,
            IValidator<IUserModel> userCreateValidator,
            IValidator<UserEditModel> userEditValidator,
            IValidator<UserEditFromProfileModel> userProfileValidator,
            IAccessGroupsService accessGroupsService,
            IAuthService authService,
            ISignInStateService signInStateService, 
            IPersonalAccessTokenService patService, 
            ILockOutManager lockOutManager)
            : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
        {
            _roleReadService = roleReadService;
            _userReadService = userReadService;
            _userWriteService = userWriteService;
            _appAuthService = appAuthService;
            _claimService = claimService;
            _localizer = localizer;
            _logger = logger;
            _authSchemeProvider = authSchemeProvider;
            _securityConfiguration = securityConfiguration;
            _ldapProvider = ldapProvider;
            _adProvider = adProvider;
            _activeDirectorySettingsService = activeDirectorySettingsService;
            _usersService = usersService;
            _userGroupsService = userGroupsService;
            _adminService = adminService;
            _employeeCardService = employeeCardService;
            _adminHistory = adminHistory;
            _userSettingsService = userSettingsService;
            _userActivityService = userActivityService;
            _user = user;
            _masterUserCacheService = masterUserCacheService;
            _authService = authService;
            _userCreateValidator = userCreateValidator;
            _userEditValidator = userEditValidator;
            _userProfileValidator = userProfileValidator;
            _signInStateService = signInStateService;
            _patService = patService;
            _lockOutManager = lockOutManager;
        }

        /// <summary>
        /// Returns one page of the user grid. request.Skip and request.Take choose the slice,
        /// request.Size is echoed back, and the response carries the page items and the total count
        /// of matches.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ReadAdminList)]
        [HttpPost]
        public async Task<AdminListResponse> List(AdminListRequest request)
        {
            // Must run before ListAsync, because ListAsync reads _rolesOfUsers, which is empty
            // until this call fills it.
            await InitUsersData();

            var allUsers = await _userReadService.GetAllAsync();
            List<MasterAppUser> filteredUsers = allUsers;
            // Filtering by FiltersSet, sorting by Sorters and Skip/Take paging all happen inside
            // the admin service over the full in-memory user list.
            var response = await _adminService.ListAsync(request.FiltersSet, filteredUsers, _rolesOfUsers, request.Sorters, request.Skip, request.Take);

            return new AdminListResponse(response.Items, response.Total, request.Size, false);
        }

        /// <summary>
        /// Feeds a directory search box with a JSON object of the form items: [{id, name}, ...],
        /// capped at 500 entries. It returns an empty object with no items key when AD integration
        /// is off, when neither lookup source applies, or when a lookup throws.
        /// </summary>
        [HttpGet]
        public async Task<Dictionary<string, object>> GetADUsersJson(string? query = null)
        {
            // Проверяем, включена ли интеграция с Active Directory
            var enableAD = await _activeDirectorySettingsService.IsADEnabled();
            if (!enableAD)
                return new Dictionary<string, object>();
            
            try
            {
                // LDAP can run on any OS, so it is tried first. When it is enabled, the Windows
                // provider is never consulted and the method returns here.
                if (await _ldapProvider.IsEnabledAsync())
                {
                    var users = await _ldapProvider.GetActiveDirectoryUsersAsync(query);
                    // Each key/value pair becomes an id/name pair. Take(500) runs after the
                    // projection, so the provider's enumeration order decides which 500 entries
                    // are kept when there are more.
                    var items = users
                        .Select(item => new Dictionary<string, string>
                        {
                            { "id", item.Key },
                            { "name", item.Value }
                        })
                        .Take(500)
                        .ToList();

                    return new Dictionary<string, object>
                    {
                        { "items", items }
                    };
                }

                // The directory provider used here works only on Windows. On another OS with LDAP
                // disabled, control falls through to the empty result.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    var users = await _adProvider.GetActiveDirectoryUsersAsync(query);
                    var items = users
                        .Select(item =>
                        {
                            var result = new Dictionary<string, string>();
                            result.Add("id", item.Key);
                            result.Add("name", item.Value);
                            return result;
                        })
                        .Take(500)
                        .ToList();

                    return new Dictionary<string, object>
                    {
                        { "items", items }
                    };
                }
            }
            catch (Exception ex)
            {
                // The error and the search query are logged, and the exception is swallowed, so
                // the caller gets the empty object rather than an error response.
                _logger.LogError(ex, "GetADUsersJson error query: {query}", query);
            }

            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Returns the full, unfiltered id-to-name map of directory users, with no entry cap.
        /// Unlike GetADUsersJson, both sources can be queried. On Windows the directory provider
        /// runs first, and an enabled LDAP provider then replaces that result entirely, so LDAP
        /// wins when both apply.
        /// </summary>
        public async Task<Dictionary<string, string>> GetADUsers()
        {
            // Проверяем, включена ли интеграция с Active Directory
            var enableAD = await _activeDirectorySettingsService.IsADEnabled();
            if (!enableAD)
            {
                return new Dictionary<string, string>();
            }

            try
            {
                var adUsers = new Dictionary<string, string>();
                
                // Проверяем платформу перед вызовом Windows-only методов
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // This result is overwritten below when LDAP is also enabled, so it reaches
                    // the caller only on Windows with LDAP off.
                    adUsers = await _adProvider.GetActiveDirectoryUsersAsync();
                }
                
                // LDAP работает на всех платформах
                if (await _ldapProvider.IsEnabledAsync())
                {
                    adUsers = await _ldapProvider.GetActiveDirectoryUsersAsync();
                }
                
                return adUsers;
            }
            catch (Exception ex)
            {
                // Any failure in either lookup is logged and turned into an empty map.
                _logger.LogError(ex, "GetADUsers error");
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Renders the list page shell by passing an empty item sequence to PrepareVM. This action
        /// supplies no user rows itself.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ReadAdminList)]
        public IActionResult Index(int filterSetId = 0)
        {
            var settings = HttpContext.GetRequestSettings();
            return View(PrepareVM<AdminListItem>(new List<AdminListItem>().AsQueryable()));
        }

        /// <summary>
        /// Runs the same pipeline as List, but starts at offset 0 and takes as many rows as the
        /// effective export limit. When the limit is null it takes int.MaxValue, meaning every
        /// match. Example: with a limit of 1000 and 1500 matches, the first 1000 rows after
        /// filtering and sorting are exported.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ReadAdminList)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(AdminListRequest request)
        {
            var csvExportLimit = await GetEffectiveCsvExportLimitAsync();

            // Fills the role map that ListAsync and the Roles column depend on. It runs once per
            // request, like in List.
            await InitUsersData();

            var allUsers = await _userReadService.GetAllAsync();
            List<MasterAppUser> filteredUsers = allUsers;

            var users = await _adminService.ListAsync(request.FiltersSet, filteredUsers, _rolesOfUsers, request.Sorters,
                0, csvExportLimit ?? int.MaxValue);

            // Not disposed here. The FileStreamResult returned below takes ownership of the stream
            // and disposes it after writing the response.
            var memoryStream = new MemoryStream();
            // Column order is name, roles, groups, status, email, AD flag, employee id, employee
            // full name, department id and department name. Roles and groups are each joined into
            // one cell. The export limit is passed again so PrepareCsvString can apply it.
            PrepareCsvString(memoryStream, users.Items, csvExportLimit,
                     l => l.Name,
                     l => GetStringRoleToList(l.Roles),
                     l => GetStringGroupToList(l.Groups),
                     l => l.Status,
                     l => l.Email,
                     l => l.AD.ToString(),
                     l => l.EmployeeId,
                     l => l.EmployeeFullName,
                     l => l.DepartmentId,
                     l => l.DepartmentName);

            // Rewinds after writing. Without this the response would start reading at the end of
            // the stream and send an empty file.
            memoryStream.Position = 0;

            return File(memoryStream, "text/csv", "admin.csv");
        }

        /// <summary>
        /// Joins group names with a bare comma and no spaces. An empty list gives an empty string.
        /// </summary>
        private static string GetStringGroupToList(List<string> list)
        {
            return string.Join(",", list);
        }

        /// <summary>
        /// Same joining rule as for groups. Example: Admin and Viewer become "Admin,Viewer".
        /// </summary>
        private static string GetStringRoleToList(List<string> list)
        {
            return string.Join(",", list);
        }

        /// <summary>
        /// Fills both per-user maps for every user, making one GetRolesAsync call per user, then
        /// appends the two status labels. Dictionary.Add throws on a duplicate key, so this must
        /// run at most once per controller instance. ASP.NET Core creates a new controller for each
        /// request, and List and ExportToCsv each call it once.
        /// </summary>
        private async Task InitUsersData()
        {
            var users = await _userReadService.GetAllAsync();
            var usersGroups = await _usersService.GetAllUsersGroupsAsync();
            foreach (var user in users)
            {
                var rolesForUser = await _userReadService.GetRolesAsync(user.Id);
                _rolesOfUsers.Add(user.Id, rolesForUser);
                // Users without an entry in the bulk group lookup get an empty collection, so
                // later code can read the map without checking for null.
                _groupsOfUsers.Add(user.Id, usersGroups.TryGetValue(user.Id, out var value) ? value : []);
            }

            _userStatuses.Add(new KeyValuePair<UserStatus, string>(UserStatus.Active, _localizer["Active"]));
            _userStatuses.Add(new KeyValuePair<UserStatus, string>(UserStatus.Blocked, _localizer["Blocked"]));
        }

        /// <summary>
        /// Shows the delete confirmation page. An empty id gives 404. A request to delete your own
        /// account shows an error view instead. An id that matches no user gives 404.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.DeleteAdminList)]
        [HttpGet]
        public async Task<IActionResult> Delete(string? id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return NotFound();
            }

            // A missing NameIdentifier claim maps to an empty string. That cannot equal id here,
            // because an empty id has already been rejected.
            var currentUserId = HttpContext.User.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? string.Empty;
            if (currentUserId == id)
            {
                ViewBag.ErrorMessage = Localizer["DeleteAuthorizedUserErrorMessage"];
                return View("_Error_Message");
            }

            // Looks the user up by the admin service among all users already loaded into memory,
            // not with a single-user query.
            var adminListItem = _adminService.GetById(await _userReadService.GetAllAsync(), id);

            if (adminListItem == null)
            {
                return NotFound();
            }

            ViewData["Title"] = _localizer["Title"].Value;
            return View(adminListItem);
        }

        /// <summary>
        /// Deletes in a fixed order: cache entry, identity user, admin history, employee card, user
        /// settings, then a logout registration, followed by a success audit. There is no rollback.
        /// If any step throws, the earlier steps stay done, the error is logged, a failure audit
        /// record is written, and the browser is still redirected to Index.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.DeleteAdminList)]
        [HttpPost]
        [ActionName("Delete")]
        public async Task<IActionResult> DeleteConfirmed(string? id)
        {
            // Fetched before the try block, so an exception from this lookup is not caught below.
            // The audit calls use user?.UserName so that writing the record does not throw when no
            // user was found.
            var user = await _usersService.GetUserAsync(id);
            try
            {
                // The cache entry is removed before the store deletion, keyed by the raw id
                // string.
                _masterUserCacheService.Remove(id);
                await _usersService.DeleteAsync(user);
                await _adminHistory.DeleteHistory(user.Id);
                await _employeeCardService.DeleteEmployeeCardAsync(id);
                // Guid.Parse throws FormatException for a non-GUID id, and that exception is
                // handled by the catch below like any other failure.
                await _userSettingsService.RemoveAsync(Guid.Parse(user.Id));
                // Records a logout for the deleted id through the sign-in state service, after the
                // stored data is gone.
                await _signInStateService.RegisterLogout(id);
                await AddAuditRecord(LoggableAction.DeleteUser, id, "User has been deleted", user?.UserName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Attempt to delete the user failed");
                await AddAuditRecord(LoggableAction.DeleteUser, id, "Attempt to delete the user failed", user?.UserName);
            }
            return RedirectToAction(nameof(Index));
        }

        /// <summary>
        /// Chooses the model and view from the ActiveDirectoryOnly setting. In that mode it uses
        /// InputModelAD with AD authentication preset and the CreateUserAD view. Otherwise it uses
        /// InputModel, records whether an "oauth" scheme is registered, and shows the CreateUser
        /// view. Both models get the AD/LDAP/Kerberos availability flags, Active as the default
        /// status, the minimum password length, roles sorted by name, and all groups.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.CreateAdminList)]
        public async Task<IActionResult> CreateUser()
        {
            IUserModel inputModel = _securityConfiguration.ActiveDirectoryOnly
                ? new InputModelAD { ActiveDirectoryAuthentication = true, OnlyOneRoleForUser = _securityConfiguration.OnlyOneRoleForUser }
                : new InputModel { IsOpenIDAvailable = await _authSchemeProvider.GetSchemeAsync("oauth") != null, OnlyOneRoleForUser = _securityConfiguration.OnlyOneRoleForUser };
            // Проверяем, включена ли интеграция с Active Directory
            inputModel.IsActiveDirectoryAvailable = await _activeDirectorySettingsService.IsADEnabled();
            inputModel.IsLdapEnabled = await _ldapProvider.IsEnabledAsync();;
            // Kerberos availability is inferred only from whether an authentication scheme named
            // KerberosAuthentication is registered. OpenID availability is inferred the same way
            // from a scheme named "oauth".
            inputModel.IsKerberosAvailable = await _authSchemeProvider.GetSchemeAsync("KerberosAuthentication") != null;
            inputModel.Status = UserStatus.Active;
            // Устанавливаем минимальную длину пароля для AD пользователей с настройки
            var adMinLength = await _settingsService.GetSettingAsync(SettingType.DefaultAdminPasswordLength);
            inputModel.AdMinLength = adMinLength.ToInt();
            // Инициализируем словарь для AD пользователей
            inputModel.AdUsers = new Dictionary<string, string>();
            // Only role names are kept, ordered alphabetically, for the role picker.
            inputModel.AllRolesList = (await _roleReadService.GetAllAsync()).OrderBy(o => o.Name).Select(s => s.Name).ToList();
            inputModel.AllGroupsDictionary = await _userGroupsService.GetAllAsync(false);

            return _securityConfiguration.ActiveDirectoryOnly
                ? View("CreateUserAD", inputModel)
                : View("CreateUser", inputModel);
        }

        /// <summary>
        /// Handles the regular create form. The post carries only user input, so the lists and
        /// availability flags are rebuilt first, which lets any later error path redisplay a
        /// complete form. Validator errors are merged into ModelState, so the single IsValid check
        /// below covers both model binding and FluentValidation errors.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.CreateAdminList)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(InputModel userData)
        {
            userData.AdUsers = new Dictionary<string, string>();
            userData.AllRolesList = (await _roleReadService.GetAllAsync()).OrderBy(o => o.Name).Select(s => s.Name).ToList();
            userData.OnlyOneRoleForUser = _securityConfiguration.OnlyOneRoleForUser;
            userData.AllGroupsDictionary = await _userGroupsService.GetAllAsync(false);
            userData.IsOpenIDAvailable = await _authSchemeProvider.GetSchemeAsync("oauth") != null;
            userData.IsActiveDirectoryAvailable = await _activeDirectorySettingsService.IsADEnabled();
            userData.IsLdapEnabled = await _ldapProvider.IsEnabledAsync();
            userData.IsKerberosAvailable = await _authSchemeProvider.GetSchemeAsync("KerberosAuthentication") != null;
            // Устанавливаем минимальную длину пароля для AD пользователей с настройки
            var adMinLength = await _settingsService.GetSettingAsync(SettingType.DefaultAdminPasswordLength);
            userData.AdMinLength = adMinLength.ToInt();
            var validationResult = await _userCreateValidator.ValidateAsync(userData);
            if (!validationResult.IsValid)
            {
                foreach (var error in validationResult.Errors)
                {
                    ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
                }
            }

            if (!ModelState.IsValid)
            {
                return View("CreateUser", userData);
            }

            var user = new MasterAppUser { UserName = userData.UserName, Email = userData.Email };

            var auditData = false;

            // Creates the identity user with the posted password and the PasswordChangeRequired
            // flag. On failure the identity errors go to ModelState and the form is shown again.
            var result = await _userWriteService.CreateAsync(user, userData.Password, userData.PasswordChangeRequired);
            if (!result.Succeeded)
            {
                return await PrepareCreateUserErrorViewResult(result, userData);
            }

            // Passing false here marks the new user as blocked. Edit uses the same call with true
            // for Active, so the second argument means "enabled". An Active status needs no call.
            if (userData.Status == UserStatus.Blocked)
            {
                await _lockOutManager.SetLockoutEnabledAsync(user.Id, false);
            }

            // Roles can only be added after the user exists, because the call needs user.Id. If
            // adding roles fails, the created user remains in the store and the form is
            // redisplayed with the errors.
            result = await _userWriteService.AddToRolesAsync(user.Id, userData.UserRoles);

            if (!result.Succeeded)
            {
                return await PrepareCreateUserErrorViewResult(result, userData);
            }

            // External providers are linked in the order AD, OpenID, Kerberos through
            // _authService. A failure stops the sequence and redisplays the form, and any links
            // made before it remain.
            if (userData.ActiveDirectoryAuthentication)
            {
                var resultAD = await _authService.AddActiveDirectoryAuthentication(user, userData.ActiveDirectoryUserSid, userData.ActiveDirectoryUserName);
                if (resultAD is MasterUserOperationResult.Failed failedResult)
                {
                    return await PrepareCreateUserErrorViewResult(failedResult.Result, userData);
                }
            }

            if (userData.OpenIDAuthentication)
            {
                var resultOID = await _authService.AddOpenIdAuthentication(user, userData.OpenIDUserId);
                if (resultOID is MasterUserOperationResult.Failed failedOIDResult)
                {
                    return await PrepareCreateUserErrorViewResult(failedOIDResult.Result, userData);
                }
            }

            if (userData.KerberosAuthentication)
            {
                // Kerberos ids are lowercased before storage, and Edit lowercases the same way
                // when it updates this login.
                var resultOID = await _authService.AddKerberosAuthentication(user, userData.KerberosUserId?.ToLower());
                if (resultOID is MasterUserOperationResult.Failed failedOIDResult)
                {
                    return await PrepareCreateUserErrorViewResult(failedOIDResult.Result, userData);
                }
            }

            // Builds the audit text. Example: roles Admin and Viewer plus group id 3 named Ops
            // give: User has been created with roles: "Admin", "Viewer" and groups: "Ops".
            string rolesString = string.Join(", ", userData.UserRoles.Select(s => "\"" + s + "\""));
            
            var groupDict = await _userGroupsService.GetAllAsync(false);
            // Group ids are turned into names through the full group dictionary, and an id missing
            // from it throws KeyNotFoundException. A null UserGroups gives an empty list, so the
            // groups part is left out of the message.
            var allGroups = userData.UserGroups?.Select(s => "\"" + groupDict[s] + "\"") ?? new List<string>();
            
            string groups = string.Join(", ", allGroups);
            string userCreatedMessage = "User has been created with roles: " + rolesString;
            if (!string.IsNullOrEmpty(groups))
                userCreatedMessage += " and groups: " + groups;
            
            auditData = true;
            if (auditData)
            {
                // Groups are saved only when at least one is selected. A null or empty selection
                // skips the call.
                if (userData.UserGroups?.Count > 0)
                {
                    await _usersService.UpdateUserGroupsAsync(user, userData.UserGroups);
                }
                await AddAuditRecord(LoggableAction.CreateUser, user.Id, userCreatedMessage, user.UserName);
                // Every successfully created user gets an empty employee card, created after the
                // audit record.
                await _employeeCardService.CreateEmptyEmployeeCardAsync(user.Id);
            }
            
            return RedirectToAction(nameof(Index));
        }

        /// <summary>
        /// Creates a user who signs in through Active Directory. The AD flag is forced on, the user
        /// name is derived from the AD account name, and a random password is generated. ModelState
        /// is checked twice: once on binding alone, and again after the derived name and password
        /// are set, so the validator sees the generated values.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.CreateAdminList)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> CreateAD(InputModelAD userData)
        {
            userData.AdUsers = new Dictionary<string, string>();
            userData.AllRolesList = (await _roleReadService.GetAllAsync()).OrderBy(o => o.Name).Select(s => s.Name).ToList();
            // Passes true here for the form's group list, whereas the group names used in the
            // audit message below are read with false.
            userData.AllGroupsDictionary = await _userGroupsService.GetAllAsync(true);
            userData.ActiveDirectoryAuthentication = true;
            
            // Проверяем, включена ли интеграция с Active Directory
            userData.IsActiveDirectoryAvailable = await _activeDirectorySettingsService.IsADEnabled();
            userData.IsLdapEnabled = await _ldapProvider.IsEnabledAsync();
            userData.IsKerberosAvailable = await _authSchemeProvider.GetSchemeAsync("KerberosAuthentication") != null;
            
            // Устанавливаем минимальную длину пароля для AD пользователей с настройки
            var adMinLength = await _settingsService.GetSettingAsync(SettingType.DefaultAdminPasswordLength);
            userData.AdMinLength = adMinLength.ToInt();
            
            if (!ModelState.IsValid)
            {
                return View("CreateUserAD", userData);
            }

            // Replaces every character that is not a word character, dot, @ or hyphen with an
            // underscore. Example: CORP\j.smith becomes CORP_j.smith, and "Anna Lee" becomes
            // Anna_Lee. In .NET, \w also matches Unicode letters, so Cyrillic names keep their
            // letters. A null AD name gives an empty user name, which is left to the validator.
            userData.UserName = Regex.Replace(userData.ActiveDirectoryUserName ?? string.Empty,"[^\\w\\.@-]", "_");
            // The PasswordGenerator arguments turn on lowercase, uppercase, digits and special
            // characters, with a length of 10.
            var password = new Password(true, true, true, true, 10);
            userData.Password = password.Next();
            
            var validationResult = await _userCreateValidator.ValidateAsync(userData);
            if (!validationResult.IsValid)
            {
                foreach (var error in validationResult.Errors)
                {
                    ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
                }
            }

            if (!ModelState.IsValid)
            {
                return View("CreateUserAD", userData);
            }

            // Only UserName and Email are set on the new record; the remaining posted fields are
            // applied by the calls that follow.
            var user = new MasterAppUser { UserName = userData.UserName, Email = userData.Email };

            var result = await _userWriteService.CreateAsync(user, userData.Password, userData.PasswordChangeRequired);
            if (!result.Succeeded)
            {
                return await PrepareCreateUserErrorViewResult(result, userData);
            }

            if (userData.Status == UserStatus.Blocked)
            {
                await _lockOutManager.SetLockoutEnabledAsync(user.Id, false);
            }

            result = await _userWriteService.AddToRolesAsync(user.Id, userData.UserRoles);

            if (!result.Succeeded)
            {
                return await PrepareCreateUserErrorViewResult(result, userData);
            }

            // Обновляем группы пользователя если они указаны
            if (userData.UserGroups != null && userData.UserGroups.Count > 0)
            {
                await _usersService.UpdateUserGroupsAsync(user, userData.UserGroups);
            }

            // Always true at this point, because the flag was forced above. The AD login is
            // written directly with provider "Active Directory", the SID as the key and the AD
            // account name as the display name. These are the same fields that Edit and Profile
            // read back. The ActiveDirectoryAuthentication claim is then stored as "True".
            if (userData.ActiveDirectoryAuthentication)
            {
                string key = userData.ActiveDirectoryUserSid;
                string value = userData.ActiveDirectoryUserName;
                result = await _userWriteService.AddLoginAsync(user.Id, new UserLoginInfo(
                    "Active Directory", key, value));

                if (!result.Succeeded)
                {
                    return await PrepareCreateUserErrorViewResult(result, userData);
                }

                result = await _claimService.AddClaimAsync(user.Id, new Claim("ActiveDirectoryAuthentication", userData.ActiveDirectoryAuthentication.ToString()));

                if (!result.Succeeded)
                {
                    return await PrepareCreateUserErrorViewResult(result, userData);
                }
            }

            // OpenID uses the same id as both the login key and the display name, then adds an
            // OpenIDAuthentication claim. Every failure goes through the shared error exit.
            if (userData.OpenIDAuthentication)
            {
                string key = userData.OpenIDUserId;
                result = await _userWriteService.AddLoginAsync(user.Id, new UserLoginInfo(
                    "OpenID", key, key));

                if (!result.Succeeded)
                {
                    return await PrepareCreateUserErrorViewResult(result, userData);
                }

                result = await _claimService.AddClaimAsync(user.Id,
                    new Claim("OpenIDAuthentication", userData.OpenIDAuthentication.ToString()));
                if (!result.Succeeded)
                {
                    return await PrepareCreateUserErrorViewResult(result, userData);
                }
            }

            // The Kerberos key is stored exactly as posted here. Its claim is named just
            // "Kerberos", which matches what Profile later updates.
            if (userData.KerberosAuthentication)
            {
                string key = userData.KerberosUserId;
                result = await _userWriteService.AddLoginAsync(user.Id, new UserLoginInfo(
                    "Kerberos", key, key));

                if (!result.Succeeded)
                {
                    return await PrepareCreateUserErrorViewResult(result, userData);
                }

                result = await _claimService.AddClaimAsync(user.Id,
                    new Claim("Kerberos", userData.KerberosAuthentication.ToString()));
                if (!result.Succeeded)
                {
                    return await PrepareCreateUserErrorViewResult(result, userData);
                }
            }

            string rolesString = string.Join(", ", userData.UserRoles.Select(s => "\"" + s + "\""));

            var groupDict = await _userGroupsService.GetAllAsync(false);
            var allGroups = userData.UserGroups?.Select(s => "\"" + groupDict[s] + "\"") ?? new List<string>();
            
            string groups = string.Join(", ", allGroups);
            string userCreatedMessage = "User has been created with roles: " + rolesString;
            if (!string.IsNullOrEmpty(groups))
                userCreatedMessage += " and groups: " + groups;

            await AddAuditRecord(LoggableAction.CreateUser, user.Id, userCreatedMessage, user.UserName);
            // Besides the audit record, this path also writes a "Create user" entry to the admin
            // history before creating the empty employee card.
            await _adminHistory.AddHistory(user, "Create user", true);
            await _employeeCardService.CreateEmptyEmployeeCardAsync(user.Id);

            return RedirectToAction(nameof(Index));
        }

        /// <summary>
        /// Shared error exit for both create actions. It copies identity errors into ModelState,
        /// writes a failure audit record with no user id and an empty name, and picks the view from
        /// the model's runtime type, so CreateAD errors return to CreateUserAD.
        /// </summary>
        private async Task<ViewResult> PrepareCreateUserErrorViewResult(IdentityResult result, IUserModel userData)
        {
            PrepareModelStateErrors(result);
            await AddAuditRecord(LoggableAction.CreateUser, default(long?), "Attempt to create user failed", "");
            return userData is InputModelAD
                ? View("CreateUserAD", userData)
                : View("CreateUser", userData);
        }

        /// <summary>
        /// Shows the password form. An unknown id gives 404. Access then depends on the
        /// UserEditPage cookie (see CheckPasswordChangePremissions). PasswordChangeRequired is
        /// prefilled from the user's claims, and the cookie value is passed to the view through
        /// ViewBag.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.UpdateDataProtectionAdmin)]
        public async Task<IActionResult> ChangePassword(string id)
        {
            var user = await _userReadService.FindByIdAsync(id);

            if (user == null)
            {
                return NotFound();
            }

            if (!await CheckPasswordChangePremissions(user))
            {
                return Forbid();
            }

            var userClaims = await _claimService.GetClaimsAsync(user.Id);

            var model = new ChangePasswordModel
            {
                Id = user.Id,
                UserName = user.UserName,
                Email = user.Email,
                PasswordChangeRequired = _claimService.GetPasswordChangeRequiredClaim(userClaims)
            };

            ViewBag.UserEditPage = Request.Cookies["UserEditPage"];

            return View(model);
        }

        /// <summary>
        /// An unknown input.Id produces a null user, which the permission check turns into 403
        /// rather than 404.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.UpdateDataProtectionAdmin)]
        [HttpPost]
        public async Task<IActionResult> ChangePassword(ChangePasswordModel input)
        {
            var user = await _userReadService.FindByIdAsync(input.Id);

            if (!await CheckPasswordChangePremissions(user))
            {
                return Forbid();
            }

            if (ModelState.IsValid)
            {
                try
                {
                    var redirectAction = Request.Cookies["UserEditPage"];

                    // Comparing the target's user name with the current login chooses the path.
                    // For another user, an admin reset runs with a freshly generated reset token
                    // and no old password. For your own account, ChangePasswordAsync runs and
                    // requires OldPassword.
                    var result = user.UserName != _currentUser.Login ?
                        await _userWriteService.ResetPasswordAsync(user.Id, await _userWriteService.GeneratePasswordResetTokenAsync(user.Id), input.Password, input.PasswordChangeRequired)
                    : await _userWriteService.ChangePasswordAsync(user.Id, input.OldPassword, input.Password, input.PasswordChangeRequired);

                    if (result.Succeeded)
                    {
                        await AddAuditRecord(LoggableAction.ChangeUserPassword, user.Id, "User password has been changed", user.UserName);

                        if (_currentUser.Login == user.UserName)
                        {
                            // Only the caller's own session is refreshed after their own password
                            // changes. Resetting another user's password leaves that user's
                            // session alone.
                            await _appAuthService.RefreshSignInAsync(user.Id);
                        }

                        redirectAction = Request.Cookies["UserEditPage"];

                        // Redirects to the action named in the cookie. Only "Edit" and "Profile"
                        // pass the permission check, so the target is one of those actions, opened
                        // with this user's id.
                        return RedirectToAction(redirectAction, new { id = user.Id });
                    }
                    else
                    {
                        // Identity error descriptions are concatenated without separators into a
                        // single audit message.
                        var sb = new StringBuilder();

                        foreach (var item in result.Errors)
                        {
                            sb.Append(item.Description);
                        }

                        await AddAuditRecord(LoggableAction.ChangeUserPassword, user.Id, sb.ToString(), user.UserName);

                        PrepareModelStateErrors(result);

                        return View(input);
                    }
                }
                catch (Exception ex)
                {
                    // An exception is logged and audited, then control falls through to the
                    // ModelState audit and the form is redisplayed.
                    _logger.LogError(ex, "Attempt to change user password has failed");
                    await AddAuditRecord(LoggableAction.ChangeUserPassword, user.Id, "Attempt to change user password has failed", user.UserName);
                }
            }

            // Reached when the model was invalid or an exception occurred. All ModelState error
            // messages are concatenated into one audit entry.
            StringBuilder stringBuilder = new StringBuilder();
            foreach (ModelStateEntry modelState in ModelState.Values)
            {
                foreach (ModelError error in modelState.Errors)
                {
                    stringBuilder.Append(error.ErrorMessage);
                }
            }

            await AddAuditRecord(LoggableAction.ChangeUserPassword, user.Id, stringBuilder.ToString(), user.UserName);

            return View(input);
        }

        /// <summary>
        /// A null user gets false, and an admin gets true. Otherwise the UserEditPage cookie
        /// decides. With "Profile", only your own account qualifies, and only if you hold
        /// UpdateDataProtectionAdmin. With "Edit", either your own account or any account when you
        /// hold UpdateAdminList. A missing or other value gets false. Example: a non-admin with
        /// UpdateAdminList arriving from Edit may change another user's password, but the same user
        /// arriving from Profile may not.
        /// </summary>
        private async Task<bool> CheckPasswordChangePremissions(MasterAppUser user)
        {
            if (user == null) return false;

            if (_user.IsAdmin) return true;

            var redirectAction = Request.Cookies["UserEditPage"];
            var hasChangePasswordUpdatePermission =
                await _user.HasPermissionAsync(PermissionEnum.UpdateDataProtectionAdmin);
            var hasAdminUpdatePermission = await _user.HasPermissionAsync(PermissionEnum.UpdateAdminList);
            // The non-short-circuit & and | operate on values already awaited above, so the result
            // equals && and || here.
            return redirectAction switch
            {
                "Profile" => user.Id == _user.Id & hasChangePasswordUpdatePermission,
                "Edit" => user.Id == _user.Id | hasAdminUpdatePermission,
                _ => false,
            };
        }

        /// <summary>
        /// Builds the edit form from stored data. IsDisabled makes the form read-only for callers
        /// without UpdateAdminList. The AD and OpenID flags come from claims, and the Kerberos flag
        /// comes from the auth service. External login ids are read from logins by provider name.
        /// The action sets the UserEditPage cookie to "Edit" and audits the read.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ReadAdminList)]
        public async Task<IActionResult> Edit(string id)
        {
            var user = await _userReadService.FindByIdAsync(id);

            if (user == null)
            {
                return NotFound();
            }

            var userEdit = new UserEditModel
            {
                Id = user.Id,
                UserName = user.UserName,
                Email = user.Email,
                OnlyOneRoleForUser = _securityConfiguration.OnlyOneRoleForUser,
                Status = !_lockOutManager.IsLockoutEnabled(user) && _lockOutManager.IsTemporaryLockoutExpired(user) ? UserStatus.Active : UserStatus.Blocked,
                IsDisabled = !await CurrentUserHasPermissionAsync(PermissionEnum.UpdateAdminList),
            };
            userEdit.AdUsers = new Dictionary<string, string>();

            // Устанавливаем минимальную длину пароля для AD пользователей с настройки
            var adMinLength = await _settingsService.GetSettingAsync(SettingType.DefaultAdminPasswordLength);
            userEdit.AdMinLength = adMinLength.ToInt();

            var userClaims = await _claimService.GetClaimsAsync(user.Id);

            userEdit.ActiveDirectoryAuthentication = _claimService.GetBoolClaim(userClaims, "ActiveDirectoryAuthentication");
            // Если AD Only режим, то AD аутентификация всегда активна
            if (_securityConfiguration.ActiveDirectoryOnly)
            {
                userEdit.ActiveDirectoryAuthentication = true;
            }
            userEdit.OpenIDAuthentication = _claimService.GetBoolClaim(userClaims, "OpenIDAuthentication");
            userEdit.KerberosAuthentication = await _authService.GetUserAuthenticationTypeValueAsync("Kerberos", user);
            userEdit.UserGroups = await _usersService.GetUserGroupsAsync(user);

            var userLogins = await _claimService.GetLoginsAsync(user.Id);
            // Provider names must match the strings written by CreateAD and
            // EditAuthenticationProviderAsync: "Active Directory", "OpenID" and "Kerberos".
            var adUserLogin = userLogins.FirstOrDefault(f => f.LoginProvider == "Active Directory");
            if (adUserLogin != null)
            {
                userEdit.ActiveDirectoryUserSid = adUserLogin.ProviderKey;
                userEdit.ActiveDirectoryUserName = adUserLogin.ProviderDisplayName;
            }

            userEdit.UserRoles = await _userReadService.GetRolesAsync(user.Id);
            userEdit.AllRolesList = (await _roleReadService.GetAllAsync()).OrderBy(o => o.Name).Select(s => s.Name).ToList();

            userEdit.AllGroupsDictionary = await _userGroupsService.GetAllAsync(false);
            var openIDUserLogin = userLogins.FirstOrDefault(f => f.LoginProvider == "OpenID");
            if (openIDUserLogin != null)
            {
                userEdit.OpenIDUserId = openIDUserLogin.ProviderKey;
            }
            userEdit.IsOpenIDAvailable = await _authSchemeProvider.GetSchemeAsync("oauth") != null;
            var kerberosUserLogin = userLogins.FirstOrDefault(f => f.LoginProvider == "Kerberos");
            if (kerberosUserLogin != null)
            {
                userEdit.KerberosUserId = kerberosUserLogin.ProviderKey;
            }

            // Проверяем, включена ли интеграция с Active Directory
            userEdit.IsActiveDirectoryAvailable = await _activeDirectorySettingsService.IsADEnabled();
            // Проверяем, включена ли интеграция c OpenLDAP
            userEdit.IsLdapEnabled = await _ldapProvider.IsEnabledAsync();;
            userEdit.IsKerberosAvailable = await _authSchemeProvider.GetSchemeAsync("KerberosAuthentication") != null;

            // НЕ добавляем существующие AD логины в ViewData["ADUsers"]
            // чтобы поиск возвращал РЕАЛЬНЫХ AD-пользователей из системы
            if (!_currentUser.IsAdmin)
            {
                var existedAD = new Dictionary<string, string>();
                if (adUserLogin != null)
                {
                    // Добавляем только текущий AD логин, чтобы он появился в списке при поиске
                    existedAD.Add(adUserLogin.ProviderKey, adUserLogin.ProviderDisplayName);
                }
                ViewData["ADUsers"] = existedAD;
            }

            // Path "/" makes the cookie visible to every action. IsEssential keeps a
            // cookie-consent policy from suppressing it. SameSite Strict keeps it off cross-site
            // requests. ChangePassword reads this value to pick its permission rule and redirect
            // target.
            Response.Cookies.Append("UserEditPage", "Edit", new CookieOptions
            {
                Path = "/",
                IsEssential = true,
                SameSite = SameSiteMode.Strict
            });

            // Each time an edit form is opened, a ReadUser audit record is written.
            await AddAuditRecord(LoggableAction.ReadUser, userEdit.Id, "User \"" + userEdit.UserName + "\" was read", userEdit.UserName);

            return View(userEdit);
        }

        /// <summary>
        /// Runs in this order: rebuild the lists, load the target and current users, validate,
        /// compare email and user name, apply any status change, compare the AD claim, edit
        /// providers (AD, Kerberos, OpenID), compare roles, call UpdateAsync, audit, apply roles
        /// and groups, refresh the cache, and log out when you edited yourself. The lockout change,
        /// history entry and provider edits happen before UpdateAsync and remain even if a later
        /// step returns the form.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.UpdateAdminList)]
        [HttpPost]

        public async Task<IActionResult> Edit(UserEditModel userData)
        {
            userData.AdUsers = new Dictionary<string, string>();
            userData.AllRolesList = (await _roleReadService.GetAllAsync()).OrderBy(o => o.Name).Select(s => s.Name).ToList();
            userData.AllGroupsDictionary = await _userGroupsService.GetAllAsync(false);
            userData.IsOpenIDAvailable = await _authSchemeProvider.GetSchemeAsync("oauth") != null;
            userData.IsActiveDirectoryAvailable = await _activeDirectorySettingsService.IsADEnabled();
            userData.IsLdapEnabled = await _ldapProvider.IsEnabledAsync();
            userData.IsKerberosAvailable = await _authSchemeProvider.GetSchemeAsync("KerberosAuthentication") != null;
            // Устанавливаем минимальную длину пароля для AD пользователей с настройки
            var adMinLength = await _settingsService.GetSettingAsync(SettingType.DefaultAdminPasswordLength);
            userData.AdMinLength = adMinLength.ToInt();
            var user = await _userReadService.FindByIdAsync(userData.Id);
            var currentLogin = _currentUser.Id;
            // The current user is loaded only to decide whether the edited account is the caller's
            // own, which ends in a logout.
            var currentUser = await _userReadService.FindByIdAsync(currentLogin);
            var editedUserIsCurrent = currentUser.Id == user.Id;

            var validationResult = await _userEditValidator.ValidateAsync(userData);
            if (!validationResult.IsValid)
            {
                foreach (var error in validationResult.Errors)
                {
                    ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
                }
            }

            if (ModelState.IsValid)
            {
                var changedEmail = string.Empty;
                if (user.Email != userData.Email)
                {
                    user.Email = userData.Email;
                    changedEmail = userData.Email;
                }

                var changedUserName = string.Empty;
                if (user.UserName != userData.UserName)
                {
                    user.UserName = userData.UserName;
                    changedUserName = userData.UserName;
                }

                UserStatus? changedStatus = null;
                var userEnabled = userData.Status == UserStatus.Active;
                // Uses the same Active rule as the GET action, and lockout changes only when this
                // stored state differs from the posted status. Example: stored Active, posted
                // Blocked gives SetLockoutEnabledAsync(id, false) and a history entry.
                var userStatus = !_lockOutManager.IsLockoutEnabled(user) && _lockOutManager.IsTemporaryLockoutExpired(user);
                if (userStatus != userEnabled)
                {
                    var lockoutResult =await _lockOutManager.SetLockoutEnabledAsync(user.Id, userEnabled);
                    // Обновляем время последней активности при активации пользователя
                    if (userEnabled)
                    {
                        await _userActivityService.UpdateUserLastActionAsync(user.Id);
                    }
                    changedStatus = userData.Status;
                    // The history text is the posted comment in quotes followed by "by" and the
                    // acting user's name, or "Changed status by" and the name when no comment was
                    // given.
                    await _adminHistory.AddHistory(user, userData.Comment == null ? "Changed status by " + User.Identity.Name : "\"" + userData.Comment + "\" by " + User.Identity.Name, userEnabled);
                }
                var userClaims = await _claimService.GetClaimsAsync(user.Id);
                // Used only for the audit text. The actual AD on/off change is applied by
                // EditAuthenticationProviderAsync below.
                var claimToReplace = _claimService.GetBoolClaim(userClaims, "ActiveDirectoryAuthentication");
                bool? changedActiveDirectoryAuthentication = null;
                if (claimToReplace != userData.ActiveDirectoryAuthentication)
                {
                    changedActiveDirectoryAuthentication = userData.ActiveDirectoryAuthentication;
                }

                var editAdResult = await EditAuthenticationProviderAsync("Active Directory", userData.ActiveDirectoryAuthentication, userData.ActiveDirectoryUserSid, userData.ActiveDirectoryUserName, user);
                if (!editAdResult)
                {
                    return View(userData);
                }

                // Kerberos ids are lowercased for both the key and the display name, matching
                // Create.
                var editKerberosResult = await EditAuthenticationProviderAsync("Kerberos", userData.KerberosAuthentication, userData.KerberosUserId?.ToLower(), userData.KerberosUserId?.ToLower(), user);
                if (!editKerberosResult)
                {
                    return View(userData);
                }

                var editOpenIdResult = await EditAuthenticationProviderAsync("OpenID", userData.OpenIDAuthentication, userData.OpenIDUserId, userData.OpenIDUserId, user);
                if (!editOpenIdResult)
                {
                    return View(userData);
                }

                var prevRoles = await _userReadService.GetRolesAsync(user.Id);

                // Except gives a set difference without duplicates. Example: stored [A, B] and
                // posted [B, C] give added [C] and removed [A]. Both are deferred queries over the
                // prevRoles list captured above, so they still compare against the pre-edit roles
                // when they are evaluated later.
                var addedRoles = userData.UserRoles!.Except(prevRoles);
                var removedRoles = prevRoles.Except(userData.UserRoles);

                var result = await _userWriteService.UpdateAsync(user);

                if (result.Succeeded)
                {
                    // Must run before UpdateUserGroupsAsync. GetUserEditComment reads the stored
                    // groups as the "before" state, so calling it after the save would report no
                    // group changes.
                    var comment = await GetUserEditComment(addedRoles, removedRoles, user, userData, changedUserName, changedEmail, changedStatus, changedActiveDirectoryAuthentication!);
                    await AddAuditRecord(LoggableAction.EditUser, user.Id, comment, user.UserName);
                    
                    // Roles and groups are applied only after UpdateAsync succeeds and the audit
                    // record is written.
                    await _userWriteService.AddToRolesAsync(user.Id, addedRoles);
                    await _userWriteService.RemoveFromRolesAsync(user.Id, removedRoles);

                    await _usersService.UpdateUserGroupsAsync(user, userData.UserGroups);

                    // Refreshes the cached entry for this user after roles and groups change.
                    // Guid.Parse requires the id to be a GUID.
                    await _masterUserCacheService.UpdateAsync(Guid.Parse(user.Id));

                    if (editedUserIsCurrent)
                    {
                        // Editing your own account always ends with a redirect to the Identity
                        // area's Logout page.
                        return RedirectToPage("/Account/Logout", new { area = "Identity" });
                    }
                    else
                        return RedirectToAction(nameof(Index));
                }
                else
                {
                    // Identity errors are concatenated into one audit message and then also shown
                    // on the form.
                    var errorDescriptions = new StringBuilder();
                    foreach (var x in result.Errors)
                    {
                        errorDescriptions.Append(x.Description);
                    }

                    await AddAuditRecord(LoggableAction.EditUser, user.Id, errorDescriptions.ToString(), user.UserName);

                    PrepareModelStateErrors(result);

                    return View(userData);
                }
            }

            // Reached when validation failed. Every ModelState message is joined into the audit
            // record and the form is shown again.
            StringBuilder stringBuilder = new StringBuilder();
            foreach (ModelStateEntry modelState in ModelState.Values)
            {
                foreach (ModelError error in modelState.Errors)
                {
                    stringBuilder.Append(error.ErrorMessage);
                }
            }

            await AddAuditRecord(LoggableAction.EditUser, user.Id, stringBuilder.ToString(), user.UserName);

            return View(userData);
        }

        /// <summary>
        /// Works like the Edit GET action, but uses UserEditFromProfileModel, ties IsDisabled to
        /// UpdateUser, and has no status field. Non-admins may open only their own profile: after
        /// the model is built, any other id returns 403. The "Profile" cookie is set only when
        /// access is allowed.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ReadUser)]
        public async Task<IActionResult> Profile(string id)
        {
            var user = await _userReadService.FindByIdAsync(id);

            if (user == null)
            {
                return NotFound();
            }

            var userEdit = new UserEditFromProfileModel
            {
                Id = user.Id,
                UserName = user.UserName,
                Email = user.Email,
                IsDisabled = !await CurrentUserHasPermissionAsync(PermissionEnum.UpdateUser),
            };
            userEdit.AdUsers = new Dictionary<string, string>();

            // Устанавливаем минимальную длину пароля для AD пользователей с настройки
            var adMinLength = await _settingsService.GetSettingAsync(SettingType.DefaultAdminPasswordLength);
            userEdit.AdMinLength = adMinLength.ToInt();

            var userClaims = await _claimService.GetClaimsAsync(user.Id);

            userEdit.ActiveDirectoryAuthentication = _claimService.GetBoolClaim(userClaims, "ActiveDirectoryAuthentication");
            // Если AD Only режим, то AD аутентификация всегда активна
            if (_securityConfiguration.ActiveDirectoryOnly)
            {
                userEdit.ActiveDirectoryAuthentication = true;
            }
            userEdit.OpenIDAuthentication = _claimService.GetBoolClaim(userClaims, "OpenIDAuthentication");
            userEdit.KerberosAuthentication = await _authService.GetUserAuthenticationTypeValueAsync("Kerberos", user);
            userEdit.UserGroups = await _usersService.GetUserGroupsAsync(user);

            var userLogins = await _claimService.GetLoginsAsync(user.Id);
            var adUserLogin = userLogins.FirstOrDefault(f => f.LoginProvider == "Active Directory");
            if (adUserLogin != null)
            {
                userEdit.ActiveDirectoryUserSid = adUserLogin.ProviderKey;
                userEdit.ActiveDirectoryUserName = adUserLogin.ProviderDisplayName;
            }

            userEdit.UserRoles = await _userReadService.GetRolesAsync(user.Id);
            userEdit.AllRolesList = (await _roleReadService.GetAllAsync()).OrderBy(o => o.Name).Select(s => s.Name).ToList();

            userEdit.AllGroupsDictionary = await _userGroupsService.GetAllAsync(false);
            var openIDUserLogin = userLogins.FirstOrDefault(f => f.LoginProvider == "OpenID");
            if (openIDUserLogin != null)
            {
                userEdit.OpenIDUserId = openIDUserLogin.ProviderKey;
            }
            userEdit.IsOpenIDAvailable = await _authSchemeProvider.GetSchemeAsync("oauth") != null;
            var kerberosUserLogin = userLogins.FirstOrDefault(f => f.LoginProvider == "Kerberos");
            if (kerberosUserLogin != null)
            {
                userEdit.KerberosUserId = kerberosUserLogin.ProviderKey;
            }

            // Проверяем, включена ли интеграция с Active Directory
            userEdit.IsActiveDirectoryAvailable = await _activeDirectorySettingsService.IsADEnabled();
            // Проверяем, включена ли интеграция с OpenLdap
            userEdit.IsLdapEnabled = await _ldapProvider.IsEnabledAsync();;
            userEdit.IsKerberosAvailable = await _authSchemeProvider.GetSchemeAsync("KerberosAuthentication") != null;

            // НЕ добавляем существующие AD логины в ViewData["ADUsers"]
            // чтобы поиск возвращал РЕАЛЬНЫХ AD-пользователей из системы
            if (!_currentUser.IsAdmin)
            {
                var existedAD = new Dictionary<string, string>();
                if (adUserLogin != null)
                {
                    // Добавляем только текущий AD логин, чтобы он появился в списке при поиске
                    existedAD.Add(adUserLogin.ProviderKey, adUserLogin.ProviderDisplayName);
                }
                ViewData["ADUsers"] = existedAD;
                var currentLogin = _currentUser.Id;
                var currentUser = await _userReadService.FindByIdAsync(currentLogin);
                // The ids of the requested user and the signed-in user must match. Admins skip
                // this whole block.
                if (user.Id != currentUser.Id)
                {
                    return Forbid();
                }
            }

            // Makes a later ChangePassword apply the Profile rule: only your own account, and only
            // with UpdateDataProtectionAdmin.
            Response.Cookies.Append("UserEditPage", "Profile", new CookieOptions
            {
                Path = "/",
                IsEssential = true,
                SameSite = SameSiteMode.Strict
            });

            return View(userEdit);
        }

        /// <summary>
        /// Saves profile edits: name, email and the three external logins. Roles and status are
        /// never changed here. Groups are reloaded from the store, overwriting whatever was posted.
        /// Non-admins may save only their own profile. On success the three authentication claims
        /// are rewritten, then you are logged out when you edited yourself, or sent to Home/Index
        /// otherwise.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.UpdateUser)]
        [HttpPost]

        public async Task<IActionResult> Profile(UserEditFromProfileModel userData)
        {
            userData.AdUsers = new Dictionary<string, string>();
            userData.AllRolesList = (await _roleReadService.GetAllAsync()).OrderBy(o => o.Name).Select(s => s.Name).ToList();
            var user = await _userReadService.FindByIdAsync(userData.Id);
            // Overwriting the posted groups with the stored ones keeps this action from changing
            // groups. It also means GetUserEditComment finds no group difference.
            userData.UserGroups = await _usersService.GetUserGroupsAsync(user);
            userData.AllGroupsDictionary = await _userGroupsService.GetAllAsync(false);
            userData.IsOpenIDAvailable = await _authSchemeProvider.GetSchemeAsync("oauth") != null;
            userData.IsActiveDirectoryAvailable = await _activeDirectorySettingsService.IsADEnabled();
            userData.IsLdapEnabled = await _ldapProvider.IsEnabledAsync();
            userData.IsKerberosAvailable = await _authSchemeProvider.GetSchemeAsync("KerberosAuthentication") != null;
            // Устанавливаем минимальную длину пароля для AD пользователей с настройки
            var adMinLength = await _settingsService.GetSettingAsync(SettingType.DefaultAdminPasswordLength);
            userData.AdMinLength = adMinLength.ToInt();
            var currentLogin = _currentUser.Id;
            var currentUser = await _userReadService.FindByIdAsync(currentLogin);
            var editedUserIsCurrent = currentUser.Id == user.Id;
            // The same self-or-admin rule as the GET action, checked before validation so a
            // forbidden caller causes no writes.
            if (!_currentUser.IsAdmin && !editedUserIsCurrent)
            {
                return Forbid();
            }
            var validationResult = await _userProfileValidator.ValidateAsync(userData);
            if (!validationResult.IsValid)
            {
                foreach (var error in validationResult.Errors)
                {
                    ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
                }
            }

            if (ModelState.IsValid)
            {
                var changedEmail = string.Empty;
                if (user.Email != userData.Email)
                {
                    user.Email = userData.Email;
                    changedEmail = userData.Email;
                }

                var changedUserName = string.Empty;
                if (user.UserName != userData.UserName)
                {
                    user.UserName = userData.UserName;
                    changedUserName = userData.UserName;
                }

                var userClaims = await _claimService.GetClaimsAsync(user.Id);
                var claimToReplace = _claimService.GetBoolClaim(userClaims, "ActiveDirectoryAuthentication");
                bool? changedActiveDirectoryAuthentication = null;
                if (claimToReplace != userData.ActiveDirectoryAuthentication)
                {
                    changedActiveDirectoryAuthentication = userData.ActiveDirectoryAuthentication;
                }

                var editAdResult = await EditAuthenticationProviderAsync("Active Directory", userData.ActiveDirectoryAuthentication, userData.ActiveDirectoryUserSid, userData.ActiveDirectoryUserName, user);
                if (!editAdResult)
                {
                    return View(userData);
                }

                var editKerberosResult = await EditAuthenticationProviderAsync("Kerberos", userData.KerberosAuthentication, userData.KerberosUserId, userData.KerberosUserId, user);
                if (!editKerberosResult)
                {
                    return View(userData);
                }

                var editOpenIdResult = await EditAuthenticationProviderAsync("OpenID", userData.OpenIDAuthentication, userData.OpenIDUserId, userData.OpenIDUserId, user);
                if (!editOpenIdResult)
                {
                    return View(userData);
                }

                var result = await _userWriteService.UpdateAsync(user);

                if (result.Succeeded)
                {
                    // Empty role lists and a null status limit the audit text to name, email and
                    // AD-flag changes. userData is accepted as UserEditModel, which the compiler
                    // allows only because the profile model derives from it.
                    var comment = await GetUserEditComment([], [], user, userData, changedUserName, changedEmail, null, changedActiveDirectoryAuthentication);
                    await AddAuditRecord(LoggableAction.EditUser, user.Id, comment, user.UserName);

                    // Claims are written with bool.ToString, so their values are "True" or
                    // "False". These are the same claim names that Edit and Profile read back.
                    await _claimService.UpdateClaimAsync(user.Id, "ActiveDirectoryAuthentication", userData.ActiveDirectoryAuthentication.ToString());
                    await _claimService.UpdateClaimAsync(user.Id, "OpenIDAuthentication", userData.OpenIDAuthentication.ToString());
                    await _claimService.UpdateClaimAsync(user.Id, "Kerberos", userData.KerberosAuthentication.ToString());
                    if (editedUserIsCurrent)
                    {
                        return RedirectToPage("/Account/Logout", new { area = "Identity" });
                    }
                    else
                        return RedirectToAction("Index", "Home");
                }
                else
                {
                    var errorDescriptions = new StringBuilder();
                    foreach (var x in result.Errors)
                    {
                        errorDescriptions.Append(x.Description);
                    }

                    await AddAuditRecord(LoggableAction.EditUser, user.Id, errorDescriptions.ToString(), user.UserName);

                    PrepareModelStateErrors(result);
                    return View(userData);
                }
            }

            StringBuilder stringBuilder = new StringBuilder();
            foreach (ModelStateEntry modelState in ModelState.Values)
            {
                foreach (ModelError error in modelState.Errors)
                {
                    stringBuilder.Append(error.ErrorMessage);
                }
            }

            await AddAuditRecord(LoggableAction.EditUser, user.Id, stringBuilder.ToString(), user.UserName);

            return View(userData);
        }

        /// <summary>
        /// Shows a user's menu settings. When nothing is stored, it builds unsaved defaults for
        /// display only: agent submenu on, and task, BPM and robot-license submenus off. A non-GUID
        /// id makes Guid.Parse throw FormatException.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ReadDataProtectionAdmin)]
        public async Task<IActionResult> Settings(string id)
        {
            var user = await _userReadService.FindByIdAsync(id);

            if (user == null)
            {
                return NotFound();
            }

            var settings = await _userSettingsService.GetUserSettingsAsync(Guid.Parse(user.Id));

            if (settings == null)
            {
                settings = new EVVIVIO.Master.Common.Models.Entities.UserSettings
                {
                    UserId = Guid.Parse(user.Id),
                    ShowAgentSubmenu = true,
                    ShowTaskSubmenu = false,
                    ShowBpmSubmenu = false,
                    ShowRobotLicenseSubmenu = false
                };
            }

            return View(settings);
        }
        
        /// <summary>
        /// Creates a personal access token for the signed-in caller, not for any user being viewed.
        /// It is named "NuGet API Key", has the Nuget scope and a null expiry, and is returned as
        /// 200 with res.Value. Every GET creates another token. Any exception is logged and
        /// answered with a bare 400.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.UpdateUser)]
        [HttpGet]
        public async Task<IActionResult> CreateNugetApiKey()
        {
            try
            {   
                var res = await _patService.CreateAsync(_currentUser.Id, "NuGet API Key", [PatScope.Nuget], null);
                return Ok(res.Value);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "CreateNugetApiKey error");
                return BadRequest();
            }
        }
     
        /// <summary>
        /// Same flow with the Mcp scope and an expiry of one calendar month from now in UTC. The
        /// log message reuses the NuGet action's text.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.UpdateUser)]
        [HttpGet]
        public async Task<IActionResult> CreateMcpAccessToken()
        {
            try
            {
                var res = await _patService.CreateAsync(_currentUser.Id, "MCP Access Token", [PatScope.Mcp], DateTime.UtcNow.AddMonths(1));
                return Ok(res.Value);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "CreateNugetApiKey error");
                return BadRequest();
            }
        }

        /// <summary>
        /// Splits users by the same Active rule used by Edit. The blocked predicate is the exact
        /// negation of the active one, so each user falls into exactly one of the two results.
        /// Passing the list by ref lets the method replace the caller's list with a new filtered
        /// list instead of changing the original.
        /// </summary>
        private void FilterUsersByStatus(ref List<MasterAppUser> users, bool isActive)
        {
            if(isActive)
            {
                users = users.Where(w => !_lockOutManager.IsLockoutEnabled(w) && _lockOutManager.IsTemporaryLockoutExpired(w)).ToList();
                return;
            }
            
            users = users.Where(w => _lockOutManager.IsLockoutEnabled(w) || !_lockOutManager.IsTemporaryLockoutExpired(w)).ToList();    
        }

        /// <summary>
        /// Errors are added under an empty key, which makes them model-level errors. They appear in
        /// the validation summary rather than next to a field.
        /// </summary>
        private void PrepareModelStateErrors(IdentityResult result)
        {
            foreach (var error in result.Errors.ToArray())
            {
                ModelState.AddModelError(string.Empty, error.Description);
            }
        }

        /// <summary>
        /// Builds a multi-line audit text with one line per change. Groups are compared between the
        /// posted selection and the stored groups, so this must run before new groups are saved.
        /// Example: email changed, role Editor added and Viewer removed give "User has been
        /// edited.", the email line, Added roles: "Editor", and Deleted roles: "Viewer".
        /// </summary>
        private async Task<string> GetUserEditComment(IEnumerable<string> addedRoles, IEnumerable<string> removedRoles, MasterAppUser user, UserEditModel userData, string changedUserName, string changedEmail, UserStatus? changedStatus, bool? changedActiveDirectoryAuthentication)
        {
            IEnumerable<string> addedRoleNames = addedRoles.Select(s => "\"" + s + "\"");
            IEnumerable<string> removedRoleNames = removedRoles.Select(s => "\"" + s + "\"");
            var prevGroups = await _usersService.GetUserGroupsAsync(user);
            var groupDict = userData.AllGroupsDictionary;
            List<string> addedGroupes = new List<string>();
            List<string> removedGroupes = new List<string>();
            // A null posted selection is treated as no groups. Every stored group is then reported
            // as deleted.
            var userGroups = userData.UserGroups ?? new List<long>();
            // Names come from userData.AllGroupsDictionary, so a group id missing from that
            // dictionary throws KeyNotFoundException.
            addedGroupes = userGroups.Except(prevGroups).Select(s => "\"" + groupDict[s] + "\"").ToList();
            removedGroupes = prevGroups.Except(userGroups).Select(s => "\"" + groupDict[s] + "\"").ToList();

            StringBuilder commentBuilder = new StringBuilder();

            commentBuilder.AppendLine("User has been edited.");
            if (!string.IsNullOrEmpty(changedUserName))
            {
                commentBuilder.AppendLine($"\"User name\" changed to \"{changedUserName}\"");
            }
            if (!string.IsNullOrEmpty(changedEmail))
            {
                commentBuilder.AppendLine($"\"Email\" changed to \"{changedEmail}\"");
            }
            if (changedStatus != null)
            {
                commentBuilder.Append($"Status changed to {changedStatus}");
            }

            var userLogins = await _claimService.GetLoginsAsync(user.Id);
            var adUserLogin = userLogins.FirstOrDefault(f => f.LoginProvider == "Active Directory");
            if (changedActiveDirectoryAuthentication != null)
            {
                // True is reported as "Enabled", and false as "Disabled". When the value is null,
                // no line is written.
                var action = changedActiveDirectoryAuthentication == true ? "\"Enabled\"" : "\"Disabled\"";
                commentBuilder.AppendLine($"\"Use Active Directory authentication\" changed to {action}");
            }

            if (addedRoleNames.Any())
            {
                commentBuilder.AppendLine($"Added roles: {string.Join(", ", addedRoleNames)}");
            }

            if (removedRoleNames.Any())
            {
                commentBuilder.AppendLine($"Deleted roles: {string.Join(", ", removedRoleNames)}");
            }

            if (addedGroupes.Any())
            {
                commentBuilder.AppendLine($"Added groups: {string.Join(", ", addedGroupes)}");
            }

            if (removedGroupes.Any())
            {
                commentBuilder.AppendLine($"Deleted groups: {string.Join(", ", removedGroupes)}");
            }

            return commentBuilder.ToString();
        }

        /// <summary>
        /// When enabled, the external login for providerName is created or updated with the given
        /// key and display name. When disabled, it is removed only if present, so disabling a
        /// provider that was never linked does nothing and returns true. On failure the errors go
        /// to ModelState and the method returns false, and the callers then stop and redisplay the
        /// form. Example: Edit with OpenID unchecked for a user who has an OpenID login calls
        /// RemoveAuthentication.
        /// </summary>
        private async Task<bool> EditAuthenticationProviderAsync(string providerName, bool authenticationIsEnabled, string externalProviderKey, string externalName, MasterAppUser user)
        {
            if (authenticationIsEnabled)
            {
                var editExternalAuthorizationResult = await _authService.EditUserExternalLogin(user, providerName, externalProviderKey, externalName);
                if (editExternalAuthorizationResult is MasterUserOperationResult.Failed failedResult)
                {
                    PrepareModelStateErrors(failedResult.Result);
                    return false;
                }
            }
            else
            {
                var isExternalLoginPresent = await _authService.IsAuthenticationProviderLoginPresent(user, providerName);
                
                if (isExternalLoginPresent)
                {
                    var removeExternalAuthorizationResult = await _authService.RemoveAuthentication(user, providerName);
                    if (removeExternalAuthorizationResult is MasterUserOperationResult.Failed failedResult)
                    {
                        PrepareModelStateErrors(failedResult.Result);
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
