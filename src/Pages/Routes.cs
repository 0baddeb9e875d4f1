/*
 * Sets up the store initializer and the router. The router finds routable components in the
 * assembly that contains Program. Each matched route is wrapped in an authorization check with
 * MainLayout as the default layout, and focus moves to the first h1 after navigation. Unmatched
 * routes and failed authorization both redirect instead of rendering content.
 */
#pragma warning disable 1591
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages
{
    public class Routes : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // This is rendered ahead of the router, so the store is set up in the same component
            // tree as every routed page.
            __builder.OpenComponent<global::Fluxor.Blazor.Web.StoreInitializer>(0);
            __builder.CloseComponent();
            __builder.AddMarkupContent(1, "\n");
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.Router>(2);
            __builder.AddComponentParameter(3, "AppAssembly", typeof(Program).Assembly);
            __builder.AddAttribute(4, "Found", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.RouteData>)((routeData) => (__builder2) => {
                __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.Authorization.AuthorizeRouteView>(5);
                __builder2.AddComponentParameter(6, "RouteData", routeData);
                __builder2.AddComponentParameter(7, "DefaultLayout", typeof(global::Master.Pages.Layout.MainLayout));
                __builder2.AddAttribute(8, "NotAuthorized", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder3) => {
                    // This fragment adds no markup. When authorization fails, it navigates to the
                    // forbidden error page while rendering.
                    NavigationManager.NavigateTo("/Error/Forbidden");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(9, "\n        ");
                __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.FocusOnNavigate>(10);
                __builder2.AddComponentParameter(11, "RouteData", routeData);
                __builder2.AddComponentParameter(12, "Selector", "h1");
                __builder2.CloseComponent();
            }
            ));
            __builder.AddAttribute(13, "NotFound", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // Any path with no matching route is sent to /Error/404 instead of showing
                // not-found content.
                NavigationManager.NavigateTo("/Error/404");
            }
            ));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }
    }
}
#pragma warning restore 1591
