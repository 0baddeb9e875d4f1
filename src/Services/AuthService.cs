/*
 * Checks a username and password against either the local Identity store or a directory service,
 * returning the matching IdentityUser or null.
 */
using System.Threading.Tasks;
using Master.UserAuth;
using Microsoft.AspNetCore.Identity;

namespace Master.Services
{
    public class AuthService
    {
        private readonly SecurityConfiguration _securityConfiguration;
        private readonly UserManager<IdentityUser> _userManager;
        private readonly LdapProvider _ldapProvider;
        private readonly ActiveDirectoryProvider _activeDirectoryProvider;

        public AuthService(SecurityConfiguration securityConfiguration, UserManager<IdentityUser> userManager, LdapProvider ldapProvider, ActiveDirectoryProvider activeDirectoryProvider)
        {
            _securityConfiguration = securityConfiguration;
            _userManager = userManager;
            _ldapProvider = ldapProvider;
            _activeDirectoryProvider = activeDirectoryProvider;
        }

        /// <summary> Метод возвращает пользователя с соответствующими логином и паролем </summary>
        /// <returns> IdentityUser, если пользователь с соответствующими логином и паролем есть, null в остальных случаях. </returns>
        public async Task<IdentityUser> GetAuthenticatedUserByCredentials(string username, string password)
        {
            IdentityUser user = null;
            try
            {
                user = await _userManager.FindByNameAsync(username);
                // Directory validation runs when no local user has this name or when
                // ActiveDirectoryOnly is set; otherwise the local password is checked.
                if (user == null || _securityConfiguration.ActiveDirectoryOnly)
                {
                    // LDAP is used when enabled, otherwise Active Directory; only one provider is
                    // consulted.
                    var authResult = _ldapProvider.Enabled ? _ldapProvider.Valid(username, password) : _activeDirectoryProvider.Valid(username, password);
                    if (authResult.Authenticated)
                    {
                        // Both providers resolve through the external login named "Active
                        // Directory", so a valid directory account with no linked local user still
                        // yields null.
                        user = await _userManager.FindByLoginAsync("Active Directory", authResult.ProviderKey);
                    }
                    else
                    {
                        user = null;
                    }
                }
                else
                {
                    if (!await _userManager.CheckPasswordAsync(user, password))
                    {
                        user = null;
                    }
                }
            }
            catch
            {
                // Any exception gives null, the same result as wrong credentials.
                user = null;
            }
            return user;
        }
    }
}
