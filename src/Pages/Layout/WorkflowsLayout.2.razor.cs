/*
 * Places the navigation bar beside a main column holding the license-expiration alert above the
 * routed page Body. On initialization it awaits the cascaded authentication state, keeps the user,
 * and passes the principal to the injected identity provider for code that reads the current user
 * from it. The markup is built by hand, and the layout's own elements carry a fixed scope
 * attribute so its isolated CSS selectors match.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Common.Identity;
using System.Security.Claims;
using LicenseExpirationAlert = Master.Pages.Common.LicenseExpirationAlert.LicenseExpirationAlert;

namespace Master.Pages.Layout;

public class WorkflowsLayout : LayoutComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to this layout's own elements only; the nested NavBar and
    /// alert components do not receive it.
    /// </summary>
    private const string ScopeAttribute = "b-fzqmw5gnjx";

    /// <summary>
    /// Needs an authentication state cascaded from above; if none is supplied this is null and the
    /// await in OnInitializedAsync throws.
    /// </summary>
    [CascadingParameter] private Task<Microsoft.AspNetCore.Components.Authorization.AuthenticationState> AuthenticationStateTask { get; set; }
    [Inject] private IIdentityProvider IdentityProvider { get; set; }
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; }

    private ClaimsPrincipal User { get; set; }

    protected override async Task OnInitializedAsync()
    {
        var authState = await AuthenticationStateTask;
        User = authState.User;
        // If the authentication task is not yet complete, the first render, including NavBar and
        // Body, can happen before the provider receives the principal.
        IdentityProvider.SetClaimsPrincipal(authState.User);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "position-relative d-flex flex-row vh-100");
        builder.AddAttribute(2, ScopeAttribute);
        builder.OpenComponent<NavBar>(3);
        builder.CloseComponent();
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "w-100 h-100 z-1 d-flex flex-column");
        builder.AddAttribute(6, "id", "container-main");
        // The custom properties set here feed the padding in the same declaration: 10px top, 1rem
        // left and right, 0 bottom. min-height: 0 lets this flex column shrink below its content's
        // height.
        builder.AddAttribute(7, "style", "--main-content-padding-top: 10px; --main-content-padding-x: 1rem; overflow-x: hidden; padding: var(--main-content-padding-top) var(--main-content-padding-x) 0; min-height: 0;");
        builder.AddAttribute(8, ScopeAttribute);
        builder.OpenComponent<LicenseExpirationAlert>(9);
        builder.CloseComponent();
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "flex-grow-1");
        builder.AddAttribute(12, "style", "min-height: 0;");
        builder.AddAttribute(13, ScopeAttribute);
        // Body is the routed page's content, placed in the flex-grow area so it fills the space
        // left under the alert.
        builder.AddContent(14, Body);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
