/*
 * Awaits the cascaded authentication state when the layout initializes, keeps its principal as the
 * layout's user, and hands the same principal to the injected identity provider. Code that reads
 * the provider then sees the signed-in user.
 */
using Master.Pages.Common.LicenseExpirationAlert;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using EVVIVIO.Master.Common.Identity;
using static EVVIVIO.Master.Common.Identity.IdentityProvider;
using System.Security.Claims;

namespace Master.Pages.Layout
{
    public partial class MainLayout
    {
        [Inject]
        private IIdentityProvider IdentityProvider { get; set; } = null!;

        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;

        private ClaimsPrincipal User { get; set; } = null!;

        [CascadingParameter]
        private Task<AuthenticationState> AuthenticationStateTask { get; set; } = null!;

        protected override async Task OnInitializedAsync()
        {
            var authState = await AuthenticationStateTask;
            User = authState.User;
            // Runs only after the await, so the provider never receives an unresolved principal.
            IdentityProvider.SetClaimsPrincipal(authState.User);
        }
    }
}
