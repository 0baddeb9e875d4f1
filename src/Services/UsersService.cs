/*
 * Answers identity and group-membership questions about the caller of the current HTTP request and
 * about stored users. Groups are kept as comma-separated id strings. The caller's own group ids
 * come from an Agent row when the token's target claim is "hub", and from the Identity user's
 * groups claim otherwise. The authorization, select-list and filter-name methods all build on that
 * list, and admins bypass the membership checks. GetClaims resolves a principal to an Identity
 * user and gathers the claims of that user's roles.
 */
using Master.Data;
using Master.Models;
using Master.UserAuth;
using Master.Utility.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Master.Services
{
    public class UsersService
    {
        private RobotizationDbContextBase _dbContext;

        private UserManager<IdentityUser> _userManager;

        private RoleManager<IdentityRole> _roleManager;

        private IHttpContextAccessor _httpContextAccessor;

        private ILogger<UsersService> _logger;

        public UsersService(DbContextInstance dbInstance, UserManager<IdentityUser> userManager, IHttpContextAccessor httpContextAccessor, ILogger<UsersService> logger, RoleManager<IdentityRole> roleManager)
        {
            _dbContext = dbInstance.GetRobotizationDbContext();
            _userManager = userManager;
            _httpContextAccessor = httpContextAccessor;
            _logger = logger;
            _roleManager = roleManager;
        }

        public async Task<List<int>> GetCurrentUserGroupsAsync()
        {
            // A token whose target claim is "hub" identifies an agent, not a user. Its groups come
            // from the Agents row whose Name equals the identity name, and FirstAsync throws if
            // there is no such row.
            var targetClaimValue = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(f => f.Type == "target")?.Value;
            if(targetClaimValue != null && targetClaimValue == "hub")
            {
                var targetAgent = await _dbContext.Agents.FirstAsync(f => f.Name == _httpContextAccessor.HttpContext.User.Identity.Name);
                var agentGroups = targetAgent.Groups;
                
                if (!string.IsNullOrEmpty(agentGroups))
                {
                    // For example, Groups "1,3" yields [1, 3]; a non-integer entry makes int.Parse
                    // throw.
                    return agentGroups.Split(",").Select(s => int.Parse(s)).ToList();
                }

                return new List<int>();
            }
            
            // Other callers must carry the standard name claim; without it FindFirst returns null
            // and reading Value throws.
            var currentUserName = _httpContextAccessor.HttpContext.User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name").Value;

            var currentUser = await _userManager.FindByNameAsync(currentUserName);

            var userClaimsHelper = new UserClaimsHelper(_userManager, currentUser);

            var userGroups = await userClaimsHelper.GetGroupsClaim();

            return userGroups;
        }

        public bool IsCurrentUserAdmin()
        {
            return _httpContextAccessor.HttpContext.User.IsAdmin();
        }

        public async Task<string> GetUserIdByName(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                // Null or empty input is returned unchanged, like any name that cannot be
                // resolved, so callers get either a user id or the original name.
                return userName;
            }

            IdentityUser user = null;

            try
            {
                user = await _userManager.FindByNameAsync(userName);
            }
            catch (Exception ex)
            {
                // A lookup failure is logged and treated as "user not found", so the name itself
                // is returned.
                _logger.LogError(ex, "An error occured while retrieving user data from database");
            }

            if (user != null)
            {
                return user.Id;
            }

            return userName;
        }

        public async Task<Dictionary<string, string>> GetUserNamesByIdsDictionary()
        {
            return await _userManager.Users.ToDictionaryAsync(k => k.Id, v => v.UserName);
        }

        public async Task<List<SelectListItem>> GetCurrentUserGroupsSelectListAsync(List<int> selectedGroups = null)
        {
            var allGroups = await _dbContext.Groups.ToDictionaryAsync(k => k.Id, v => v.Name);
            List<int> currentUserGroups = await GetCurrentUserGroupsAsync();

            bool isAdmin = _httpContextAccessor.HttpContext.User.IsAdmin();

            List<SelectListItem> selectList = new List<SelectListItem>();

            foreach (var item in allGroups)
            {
                // Admins get every group enabled, while others can pick only groups they belong
                // to. Example: groups {1: A, 2: B}, user groups [2] and selectedGroups [1] give A
                // disabled but selected, and B enabled and unselected.
                var selectListItem = new SelectListItem()
                {
                    Value = item.Key.ToString(),
                    Text = item.Value,
                    Disabled = isAdmin ? false : !currentUserGroups.Contains(item.Key),
                    Selected = selectedGroups != null && selectedGroups.Contains(item.Key)
                };
                selectList.Add(selectListItem);
            }

            return selectList;
        }

        public async Task<bool> CheckCurrectUserGroupAuthorization(string recordGroups)
        {
            if (_httpContextAccessor.HttpContext.User.IsAdmin())
            {
                return true;
            }

            // A record with no groups is open to every caller.
            if (string.IsNullOrEmpty(recordGroups))
            {
                return true;
            }

            var recordGroupsList = recordGroups.Split(",").Select(s => int.Parse(s)).ToList();

            if (recordGroupsList.Count > 0)
            {
                List<int> currentUserGroups = await GetCurrentUserGroupsAsync();

                // Access needs at least one shared group id: record "1,4" passes for user groups
                // [4, 7] and fails for [2].
                if (recordGroupsList.Intersect(currentUserGroups).Count() > 0)
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        public async Task<string[]> GetGroupNamesByIds(string recordGroups)
        {
            if (string.IsNullOrEmpty(recordGroups))
            {
                return new string[0];
            }

            // Ids with no matching group are dropped, and names come out in allGroups order, not
            // in the order of the string.
            var recordGroupsList = recordGroups.Split(",").Select(s => int.Parse(s)).ToArray();

            var allGroups = await _dbContext.Groups.ToDictionaryAsync(k => k.Id, v => v.Name);

            return allGroups.Where(w => recordGroupsList.Contains(w.Key)).Select(s => s.Value).ToArray();
        }

        public async Task<string[]> GetCurrentUserFilterGroupNames()
        {
            var allGroups = await _dbContext.Groups.ToDictionaryAsync(k => k.Id, v => v.Name);
            
            var isAdmin = _httpContextAccessor.HttpContext.User.IsAdmin();

            if (isAdmin)
            {
                // Admins see every group name; other callers see only the groups they belong to.
                return allGroups.Select(s => s.Value).ToArray();
            }

            var currentUserGroups = await GetCurrentUserGroupsAsync();

            return allGroups.Where(w => currentUserGroups.Contains(w.Key)).Select(s => s.Value).ToArray();
        }

        public async Task<string[]> GetAllUserEmails()
        {
            return await _userManager.Users.Select(s => s.Email).ToArrayAsync();
        }

        public async Task<List<Claim>> GetClaims(ClaimsPrincipal claimsUser)
        {
            List<Claim> claims = new List<Claim>();

            // Windows principals get no claims from this method.
            var winUser = claimsUser as System.Security.Principal.WindowsPrincipal;
            if (winUser != null)
            {
                return claims;
            }
            
            if (claimsUser.Claims.Any())
            {
                IdentityUser currentUser = null;
                var userId = string.Empty;

                try
                {
                    // If the nameidentifier claim is missing, FindFirst returns null and Value
                    // throws. The empty catch leaves userId empty, so the name lookup is tried
                    // instead.
                    userId = claimsUser.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier").Value;
                }
                catch
                {

                }

                if (!string.IsNullOrEmpty(userId))
                {
                    currentUser = await _userManager.FindByIdAsync(userId);
                }

                if (currentUser == null)
                {
                    var callerName = string.Empty;
                    try
                    {
                        // The name claim gets the same fallback: if it is missing too, currentUser
                        // stays null and an empty list is returned.
                        callerName = claimsUser.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name").Value;
                    }
                    catch
                    {

                    }

                    if (!string.IsNullOrEmpty(callerName))
                    {
                        currentUser = await _userManager.FindByNameAsync(callerName);
                    }
                }

                if (currentUser == null)
                {
                    return claims;
                }

                var roleStrings = await _userManager.GetRolesAsync(currentUser);

                // All roles are loaded and filtered in memory, keeping only those whose Name is
                // among the user's role names.
                var applicableRoles = _roleManager.Roles.AsEnumerable().Where(r => roleStrings.Contains(r.Name)).ToList();

                foreach (var role in applicableRoles)
                {
                    var roleClaims = await _roleManager.GetClaimsAsync(role);
                    claims.AddRange(roleClaims);
                }

                claims = claims.Distinct().ToList();
            }

            return claims;
        }
    }
}
