/*
 * Builds the HTML document that every page is served in: a head with charset, viewport and base
 * settings, the stylesheets and scripts, and the head outlet, then a body holding the routed
 * content followed by more scripts. Every asset URL goes through AddAutoVersion, which asks the
 * injected file version provider to add a version marker to the path. The head outlet and the
 * routes component use the same render mode, interactive server without prerendering, so both
 * become live only after the framework script connects. The order of elements sets which
 * stylesheets win and which scripts load first.
 */
#pragma warning disable 1591
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages
{
    public class App : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Each builder call carries a sequence number that must stay fixed and unique for its
        /// position in this method, because the renderer compares trees by those numbers. Every
        /// OpenElement or OpenComponent must be matched by a Close call in the same nesting order.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<!DOCTYPE html>\n");
            __builder.OpenElement(1, "html");
            __builder.AddAttribute(2, "lang", "en");
            __builder.OpenElement(3, "head");
            // The base href is the root, so relative asset paths below resolve from the root on
            // any page route. For example, css/blazor-style.css becomes /css/blazor-style.css,
            // just like the paths written with a leading slash.
            __builder.AddMarkupContent(4, "<meta charset=\"utf-8\">\n    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">\n    <base href=\"/\">\n\n    ");
            __builder.OpenElement(5, "link");
            __builder.AddAttribute(6, "rel", "stylesheet");
            // AddAutoVersion adds a version query built from the file's content when the file is
            // found under the web root, so a changed file gets a new URL and browsers fetch it
            // again. A path it cannot find comes back without a version.
            __builder.AddAttribute(7, "href", AddAutoVersion("/lib/bootstrap5/dist/css/bootstrap.min.css"));
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\n    ");
            __builder.OpenElement(9, "link");
            __builder.AddAttribute(10, "rel", "stylesheet");
            __builder.AddAttribute(11, "href", AddAutoVersion("_content/DevExpress.Blazor.Themes/bootstrap-external.bs5.min.css"));
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\n    ");
            __builder.OpenElement(13, "link");
            __builder.AddAttribute(14, "rel", "stylesheet");
            __builder.AddAttribute(15, "type", "text/css");
            __builder.AddAttribute(16, "href", AddAutoVersion("css/blazor-style.css"));
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\n    ");
            __builder.OpenElement(18, "link");
            __builder.AddAttribute(19, "rel", "icon");
            __builder.AddAttribute(20, "type", "image/x-icon");
            __builder.AddAttribute(21, "href", AddAutoVersion("Images/favicon.svg"));
            __builder.CloseElement();
            __builder.AddMarkupContent(22, "\n    ");
            __builder.OpenElement(23, "link");
            __builder.AddAttribute(24, "rel", "stylesheet");
            __builder.AddAttribute(25, "href", AddAutoVersion("lib/bootstrap-icons/font/bootstrap-icons.css"));
            __builder.CloseElement();
            __builder.AddMarkupContent(26, "\n    ");
            __builder.OpenElement(27, "link");
            __builder.AddAttribute(28, "rel", "stylesheet");
            __builder.AddAttribute(29, "href", AddAutoVersion("/css/common-style.css"));
            __builder.CloseElement();
            __builder.AddMarkupContent(30, "\n    ");
            __builder.OpenElement(31, "link");
            __builder.AddAttribute(32, "rel", "stylesheet");
            __builder.AddAttribute(33, "href", AddAutoVersion("/css/NavBar.css"));
            __builder.CloseElement();
            __builder.AddMarkupContent(34, "\n    ");
            __builder.OpenElement(35, "link");
            __builder.AddAttribute(36, "rel", "stylesheet");
            __builder.AddAttribute(37, "href", AddAutoVersion("Fonts/stylesheet.css"));
            __builder.CloseElement();
            __builder.AddMarkupContent(38, "\n    ");
            __builder.OpenElement(39, "link");
            __builder.AddAttribute(40, "rel", "stylesheet");
            // For rules of equal specificity, later stylesheets override earlier ones, so moving a
            // link can change which styles apply. The site sheet and the light color sheet load
            // after the shared and bootstrap sheets.
            __builder.AddAttribute(41, "href", AddAutoVersion("/css/site.css"));
            __builder.CloseElement();
            __builder.AddMarkupContent(42, "\n    ");
            __builder.OpenElement(43, "link");
            __builder.AddAttribute(44, "rel", "stylesheet");
            __builder.AddAttribute(45, "href", AddAutoVersion("/css/SemanticColors/light-colors.css"));
            __builder.CloseElement();
            __builder.AddMarkupContent(46, "\n    ");
            __builder.OpenElement(47, "link");
            __builder.AddAttribute(48, "rel", "stylesheet");
            __builder.AddAttribute(49, "href", AddAutoVersion("/lib/jqueryui/themes/base/jquery-ui.min.css"));
            __builder.CloseElement();
            __builder.AddMarkupContent(50, "\n\n    ");
            __builder.OpenElement(51, "link");
            __builder.AddAttribute(52, "href", AddAutoVersion("_content/Z.Blazor.Diagrams/style.min.css"));
            __builder.AddAttribute(53, "rel", "stylesheet");
            __builder.CloseElement();
            __builder.AddMarkupContent(54, "\n    ");
            __builder.OpenElement(55, "link");
            __builder.AddAttribute(56, "href", AddAutoVersion("_content/Z.Blazor.Diagrams/default.styles.min.css"));
            __builder.AddAttribute(57, "rel", "stylesheet");
            __builder.CloseElement();
            __builder.AddMarkupContent(58, "\n\n    ");
            __builder.OpenElement(59, "link");
            __builder.AddAttribute(60, "href", AddAutoVersion("/lib/quill/dist/quill.snow.css"));
            __builder.AddAttribute(61, "rel", "stylesheet");
            __builder.CloseElement();
            __builder.AddMarkupContent(62, "\n    ");
            __builder.OpenElement(63, "link");
            __builder.AddAttribute(64, "href", AddAutoVersion("/lib/quill/dist/quill.bubble.css"));
            __builder.AddAttribute(65, "rel", "stylesheet");
            __builder.CloseElement();
            __builder.AddMarkupContent(66, "\n\n    ");
            __builder.OpenElement(67, "link");
            __builder.AddAttribute(68, "href", AddAutoVersion("/lib/quill-mention/dist/quill.mention.css"));
            __builder.AddAttribute(69, "rel", "stylesheet");
            __builder.CloseElement();
            __builder.AddMarkupContent(70, "\n\n    ");
            __builder.OpenElement(71, "link");
            __builder.AddAttribute(72, "rel", "stylesheet");
            __builder.AddAttribute(73, "href", AddAutoVersion("Master.styles.css"));
            __builder.CloseElement();
            __builder.AddMarkupContent(74, "\n\n    ");
            __builder.OpenElement(75, "script");
            __builder.AddAttribute(76, "src", AddAutoVersion("js/Blazor/DonutComponentResize.js"));
            __builder.CloseElement();
            __builder.AddMarkupContent(77, "\n    ");
            __builder.OpenElement(78, "script");
            __builder.AddAttribute(79, "src", AddAutoVersion("js/Blazor/LicenseExpirationAlert.js"));
            __builder.CloseElement();
            __builder.AddMarkupContent(80, "\n    ");
            __builder.OpenElement(81, "script");
            // jQuery is loaded before jQuery UI because jQuery UI attaches itself to the global
            // jQuery object when it loads.
            __builder.AddAttribute(82, "src", AddAutoVersion("lib/jquery/dist/jquery.min.js"));
            __builder.CloseElement();
            __builder.AddMarkupContent(83, "\n    ");
            __builder.OpenElement(84, "script");
            __builder.AddAttribute(85, "src", AddAutoVersion("lib/jqueryui/jquery-ui.min.js"));
            __builder.CloseElement();
            __builder.AddMarkupContent(86, "\n    ");
            __builder.OpenElement(87, "script");
            __builder.AddAttribute(88, "src", AddAutoVersion("js/site.js"));
            __builder.CloseElement();
            __builder.AddMarkupContent(89, "\n\n    ");
            // The head outlet renders titles and head content supplied by routed pages. It gets
            // the same render mode as the routes so that content set by interactive pages can
            // reach it.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.HeadOutlet>(90);
            __builder.AddComponentRenderMode(RenderModeForPage);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(91, "\n\n");
            __builder.OpenElement(92, "body");
            // All routed content renders inside this component over the interactive server
            // connection. Prerendering is off, so the initial response contains nothing from it.
            __builder.OpenComponent<global::Master.Pages.Routes>(93);
            __builder.AddComponentRenderMode(RenderModeForPage);
            __builder.CloseComponent();
            __builder.AddMarkupContent(94, "\n");
            __builder.OpenElement(95, "script");
            // This framework script starts the interactive connection. Without it, the head outlet
            // and routes above would never render, since neither is prerendered.
            __builder.AddAttribute(96, "src", AddAutoVersion("_framework/blazor.web.js"));
            __builder.CloseElement();
            __builder.AddMarkupContent(97, "\n");
            __builder.OpenElement(98, "script");
            __builder.AddAttribute(99, "src", AddAutoVersion("_content/Z.Blazor.Diagrams/script.min.js"));
            __builder.CloseElement();
            __builder.AddMarkupContent(100, "\n\n");
            __builder.OpenElement(101, "script");
            // Popper comes before the standalone Bootstrap script because Bootstrap's dropdowns,
            // tooltips and popovers need Popper when they are created.
            __builder.AddAttribute(102, "src", AddAutoVersion("/lib/popper/dist/umd/popper.min.js"));
            __builder.CloseElement();
            __builder.AddMarkupContent(103, "\n");
            __builder.OpenElement(104, "script");
            __builder.AddAttribute(105, "src", AddAutoVersion("/lib/bootstrap5/dist/js/bootstrap.min.js"));
            __builder.CloseElement();
            __builder.AddMarkupContent(106, "\n\n    ");
            __builder.OpenElement(107, "script");
            // Quill must load before the mention module, which registers itself with the global
            // Quill object.
            __builder.AddAttribute(108, "src", AddAutoVersion("/lib/quill/dist/quill.js"));
            __builder.CloseElement();
            __builder.AddMarkupContent(109, "\n\n    ");
            __builder.OpenElement(110, "script");
            __builder.AddAttribute(111, "src", AddAutoVersion("/lib/quill-mention/dist/quill.mention.js"));
            __builder.CloseElement();
            // These last two calls close the body and then the html element, balancing the nesting
            // opened at the top.
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998

        /// <summary>
        /// A new mode instance is created on each read. Passing false turns prerendering off for
        /// both components that use it.
        /// </summary>
        private IComponentRenderMode RenderModeForPage => new InteractiveServerRenderMode(false);

        /// <summary>
        /// The request's path base lets the provider remove that prefix from the path before
        /// looking up the file. When HttpContext is null, an empty path base is used, so the call
        /// does not fail.
        /// </summary>
        private string AddAutoVersion(string path) => FileVersionProvider.AddFileVersionToPath(HttpContext?.Request.PathBase ?? PathString.Empty, path);

        /// <summary>
        /// This value is cascaded in while the component renders for a request. AddAutoVersion
        /// still works when it is null.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.CascadingParameterAttribute()]
        public HttpContext HttpContext { get; set; }

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }
    }
}
#pragma warning restore 1591
