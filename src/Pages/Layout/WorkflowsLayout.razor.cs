/*
 * Page layout that places NavBar beside a full-height column holding LicenseExpirationAlert above
 * the routed page's Body. During async initialization it awaits the cascaded authentication state,
 * keeps the user, and passes that principal to IIdentityProvider.SetClaimsPrincipal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Master.Shared.Layout;
using EVVIVIO.Master.Common.Identity;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Master.Pages.Layout;

public class WorkflowsLayout : LayoutComponentBase
{
    /// <summary>
    /// Added with no value to each of the three elements this layout builds itself. Stylesheet
    /// rules that select on this attribute match only those elements; the NavBar and
    /// LicenseExpirationAlert components don't receive it.
    /// </summary>
    private const string ScopeAttribute = "b-b61t3wiis3";

    /// <summary>
    /// Two custom properties set the top and horizontal padding, and the padding shorthand in the
    /// same string reads them. min-height: 0 lets this flex item shrink below its content height
    /// inside the vh-100 row.
    /// </summary>
    private const string MainContainerStyle = "--main-content-padding-top: 10px; --main-content-padding-x: 1rem; overflow-x: hidden; padding: var(--main-content-padding-top) var(--main-content-padding-x) 0; min-height: 0;";

    private ClaimsPrincipal User { get; set; }

    [Inject]
    private IIdentityProvider IdentityProvider { get; set; }
    
    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;

	[Inject]
	private IFileVersionProvider FileVersionProvider { get; set; }
    
    protected override async Task OnInitializedAsync()
    {
        // Blazor can render once before this await finishes, so User and the identity provider's
        // principal are unset until it completes.
        var auth = await AuthenticationStateTask;

        User = auth.User;

        IdentityProvider.SetClaimsPrincipal(auth.User);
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
        builder.AddAttribute(7, "style", MainContainerStyle);
        builder.AddAttribute(8, ScopeAttribute);
        builder.OpenComponent<Master.Pages.Common.LicenseExpirationAlert.LicenseExpirationAlert>(9);
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "flex-grow-1");
        // Paired with flex-grow-1 so the Body container fills the rest of the column's height and
        // may shrink below its content height.
        builder.AddAttribute(12, "style", "min-height: 0;");
        builder.AddAttribute(13, ScopeAttribute);
        builder.AddContent(14, Body);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
