/*
 * Holds one claims principal, set through SetClaimsPrincipal and read back through Principal,
 * which stays null until that call is made.
 */
using System.Security.Claims;
using EVVIVIO.Master.Common.Identity;

namespace Master.UserAuth
{
    internal sealed class ClaimsPrincipalProvider : IIdentityProvider
    {
        private ClaimsPrincipal? _principal;
        
        public ClaimsPrincipal? Principal => _principal;
        
        public void SetClaimsPrincipal(ClaimsPrincipal claimsPrincipal)
        {
            _principal = claimsPrincipal;
        }
    }
}
