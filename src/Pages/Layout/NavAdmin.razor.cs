/*
 * Builds the admin and account entries of the navigation bar for the signed-in user.
 * Initialization reads the authentication state, keeps the principal and its name-identifier
 * claim, and works out whether the sign-in method was RemoteAuth or EnhancedAuth. After the first
 * render the menu is built from role permissions and navbar section rights, then StateHasChanged
 * shows it. An item is highlighted by comparing the current URL path with the item's URL.
 */
using Master.Extensions;
using Master.Models.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Infrastructure.UserAuth;
using System.Security.Claims;
using EVVIVIO.Master.Common.Constants;

namespace Master.Pages.Layout;

public partial class NavAdmin : ComponentBase
{
    private static readonly MenuItem AdminMenuItem = new("Admin_button", "/admin", "/Images/MainMenu/Administrator.svg");
    private static readonly MenuItem LoginMenuItem = new("Login_button", "/Identity/Account/Login", "/Images/MainMenu/Login.svg");
    private static readonly MenuItem LogoutMenuItem = new("Logout_button", "/Identity/Account/Logout", "/Images/MainMenu/Logout.svg");
    /// <summary>
    /// Set when the AuthenticationMethod claim parses to RemoteAuth or EnhancedAuth; it hides the
    /// Login and Logout entries.
    /// </summary>
    private bool _isAutoLogon;
    [Parameter] public bool            NavBarCollapsed { get; set; }
    [Inject]   private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject]   private NavigationManager NavigationManager { get; set; }
    [Inject]   private IMasterUser       MasterUser        { get; set; }
    [Inject]   private SecurityConfiguration SecurityConfiguration { get; set; }
    [Inject]   private IHttpContextAccessor Accessor { get; set; }
    [Inject]   private IStringLocalizer<Master.Shared.SharedResource> Localizer { get; set; }
    [Inject]   private IFileVersionProvider FileVersionProvider { get; set; }
    [Inject]   private IUserReadService UserReadService { get; set; }
    ClaimsPrincipal User { get; set; }
    string UserId { get; set; }
    private List<MenuItem> NavAdminMenuItems { get; set; } = new();

    protected override async Task OnInitializedAsync()
    {
        var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        User = authState.User;
        if (User != null)
        {
            UserId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        }

        // The list starts empty, so the first render shows no entries until OnAfterRenderAsync
        // fills it.
        NavAdminMenuItems = new();
        var authValue = User?.FindFirstValue("AuthenticationMethod");
        // TryParse returns false for a missing claim or unknown text, so such users count as not
        // auto-logon.
        _isAutoLogon = Enum.TryParse(authValue, out AuthenticationMethod authMethod)
                       && authMethod is AuthenticationMethod.RemoteAuth or AuthenticationMethod.EnhancedAuth;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender)
        {
            // Assigning the list does not re-render the component by itself, so StateHasChanged is
            // needed to show the items.
            NavAdminMenuItems = await GetMenuItems();
            StateHasChanged();
        }
    }

    // Method to fetch menu items based on user roles
    private async Task<List<MenuItem>> GetMenuItems()
    {
        var menuItems = new List<MenuItem>();
        if (User.IsApplicationAuthenticated())
        {
            var permissions = await MasterUser.GetRolePermissionsAsync();
            var sections = User.GetNavBarSectionRights(permissions);

            if (sections[NavbarSections.Admin])
            {
                var adminItem = AdminMenuItem;
                // The Admin entry is not highlighted on the Settings or Profile page, so only the
                // user entry lights up there.
                adminItem.IsActive = IsAdminSectionActive() && !IsUrlMatch(SettingsMenuItem.Url)
                                                            && !IsUrlMatch(ProfileMenuItem.Url);
                menuItems.Add(adminItem);
            }

            var subMenuItems = new List<MenuItem>();
            if (sections[NavbarSections.Settings])
            {
                var settingsItem = SettingsMenuItem;
                settingsItem.IsActive = IsUrlMatch(settingsItem.Url);
                subMenuItems.Add(settingsItem);
            }

            if (!_isAutoLogon)
            {
                subMenuItems.Add(LogoutMenuItem);
            }

            if (sections[NavbarSections.UserProfile])
            {
                var login = MasterUser.Login ?? "Profile";
                // A 30-character login keeps its first 23 characters plus "...", 26 characters in
                // all; a login of 23 characters or fewer is left unchanged.
                var truncated = login.Length > 23 ? login[..23] + "..." : login;
                var userItem = new MenuItem(truncated, $"/admin/Profile/{UserId}", "/Images/MainMenu/Profile.svg");
                // The user entry is active on its own page or when any child is active; only
                // Settings can be active here, since Logout's flag is never set.
                userItem.IsActive = IsUrlMatch(userItem.Url) || subMenuItems.Any(p => p.IsActive);
                userItem.SubMenuItems = subMenuItems;
                menuItems.Add(userItem);
            }
            else
            {
                // Without the profile right, Settings and Logout appear as top-level entries
                // instead of under the user entry.
                menuItems.AddRange(subMenuItems);
            }
        }
        else
        {
            // Auto-logon users are not offered Login even when unauthenticated, so they may see no
            // entries at all.
            if (!_isAutoLogon)
            {
                menuItems.Add(LoginMenuItem);
            }
        }

        return menuItems;
    }

    private bool IsAdminSectionActive()
    {
        var currentUrl  = NavigationManager.Uri;
        var uri         = new Uri(currentUrl);
        var path        = uri.AbsolutePath;

        // Check if current URL is among those under /admin
        return AdminPages.Urls.Any(adminPath => path.StartsWith(adminPath, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Only the path is compared, ignoring case, so a query string or fragment on the current URL
    /// does not prevent a match.
    /// </summary>
    private bool IsUrlMatch(string menuUrl)
    {
        var currentUrl = NavigationManager.Uri;
        var uri        = new Uri(currentUrl);
        var path       = uri.AbsolutePath;
        return path.Equals(menuUrl, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A new item is built on each access, using whatever UserId holds at that moment.
    /// </summary>
    private MenuItem ProfileMenuItem => new("Profile", $"/admin/Profile/{UserId}", "/Images/MainMenu/Profile.svg");

    /// <summary>
    /// The capital "A" in "/Admin" still matches, because IsUrlMatch ignores case.
    /// </summary>
    private MenuItem SettingsMenuItem => new("Settings", $"/Admin/Settings/{UserId}", "/Images/MainMenu/Settings.svg");
}
