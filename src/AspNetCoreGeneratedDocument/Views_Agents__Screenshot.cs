/*
 * Renders the agent screenshot panel in two layouts, chosen by whether ViewData holds a non-null
 * "AgentId". Without one it is a dismissible modal; with one it is a container with a sticky
 * header and a scrolling body. The header holds an empty title and three localized buttons for
 * opening the screenshot in a new tab, downloading it and updating it. The image element is
 * emitted without a source and the two hidden inputs without values, so their ids are the only
 * hooks to them.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Localization;
    using System.Text.Json;
    using Master;
    using Microsoft.AspNetCore.Html;
#nullable restore
    #line 1 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
using Microsoft.AspNetCore.Html;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"07d86eda41c301ee7c97f609b3ea7ab6ea18ba1666a146600962fe56ecf43fd9", @"/Views/Agents/_Screenshot.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"7a5b343b4cd338289665738ec54acd44758620ee6d8efd3ef026b3f15b0d5558", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Agents/_Screenshot.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Agents__Screenshot : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// Writes the panel in one synchronous pass with no awaits. Every layout choice below tests
        /// the single agentId local.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 3 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
  
    // A missing key reads as null through the ViewData indexer and selects the modal layout. Any
    // non-null value selects the container layout.
    var agentId = ViewData["AgentId"];
    var agentName = ViewData["AgentName"];

#line default
#line hidden
#nullable disable
            // Both hidden inputs are rendered with ids only and no value.
            WriteLiteral("\r\n<input id=\"DiagnosticAgentId\" type=\"hidden\" />\r\n<input id=\"DiagnosticAgentName\" type=\"hidden\" />\r\n\r\n<div");
            BeginWriteAttribute("class", " class=\"", 235, "\"", 324, 1);
#nullable restore
#line 12 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
// Outermost wrapper, styled as modal content without an agent id and as a fluid container with
// one.
WriteAttributeValue("", 243, agentId == null ? "modal-content agent-diagnostic-content" : "container-fluid", 243, 81, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n    <div");
            BeginWriteAttribute("class", " class=\"", 338, "\"", 388, 1);
#nullable restore
#line 14 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
// In modal mode the empty value leaves this wrapper with no class, so sticky-top applies only to
// the container layout.
WriteAttributeValue("", 346, agentId != null ? "sticky-top" : "", 346, 42, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n        <div");
            BeginWriteAttribute("class", " class=\"", 406, "\"", 511, 1);
#nullable restore
#line 16 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
WriteAttributeValue("", 414, agentId == null ? "modal-header agent-diagnostic-header" : "row diagnostic-information-header", 414, 97, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The h5 title is rendered empty.
            WriteLiteral(">\r\n\r\n            <h5 id=\"diagnosticScreenShotHeader\" class=\"modal-title\"></h5>\r\n\r\n");
#nullable restore
#line 20 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
             // The × close button exists only in modal mode, where data-bs-dismiss closes the
             // enclosing Bootstrap modal.
             if (agentId == null)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button type=\"button\" class=\"close\" data-bs-dismiss=\"modal\" aria-label=\"Close\">\r\n                    <span aria-hidden=\"true\">&times;</span>\r\n                </button>\r\n");
#nullable restore
#line 24 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n\r\n        <div");
            BeginWriteAttribute("class", " class=\"", 876, "\"", 981, 1);
#nullable restore
#line 26 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
// This second header block uses exactly the same class choice as the first one above, so both
// header rows look alike in either layout.
WriteAttributeValue("", 884, agentId == null ? "modal-header agent-diagnostic-header" : "row diagnostic-information-header", 884, 97, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Each of the three buttons is identified only by its id and styled with the same
            // agent-screenshot-button class. No handler is attached in this markup.
            WriteLiteral(">\r\n\r\n            <div class=\"agent-screenshot-buttons-div\">\r\n                <button id=\"OpenScreenshotInNewTab\" type=\"button\" class=\"btn btn-primary agent-screenshot-button\">");
#nullable restore
#line 29 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
                                                                                                           Write(Localizer["Open_screenshot_in_new_tab"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n                <button id=\"DownloadScreenshot\" type=\"button\" class=\"btn btn-primary agent-screenshot-button\">");
#nullable restore
#line 30 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
                                                                                                           Write(Localizer["Download_screenshot"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n                <button id=\"UpdateScreenshot\" type=\"button\" class=\"btn btn-primary agent-screenshot-button\">");
#nullable restore
#line 31 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
                                                                                                         Write(Localizer["Update_screenshot"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n            </div>\r\n\r\n        </div>\r\n\r\n    </div>\r\n    \r\n    <div");
            BeginWriteAttribute("class", " class=\"", 1578, "\"", 1663, 1);
#nullable restore
#line 37 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
// Body wrapper: modal-body with the screenshot body class in modal mode, a vertically scrolling
// block otherwise.
WriteAttributeValue("", 1586, agentId == null ? "modal-body agent-screenshot-body" : "overflow-y-scroll", 1586, 77, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The img tag has no src attribute in this output.
            WriteLiteral(">\r\n        <div>\r\n            <img id=\"ScreenshotPlace\" class=\"agent-screenshot\" />\r\n        </div>\r\n    </div>\r\n\r\n");
#nullable restore
#line 44 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
     // Footer with a Close button, rendered only in the modal layout.
     if (agentId == null)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"modal-footer agent-diagnostic-footer\">\r\n            <button type=\"button\" class=\"btn btn-secondary\" data-bs-dismiss=\"modal\">");
#nullable restore
#line 47 "/Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
                                                                                  Write(Localizer["Close"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n        </div>\r\n");
#nullable restore
#line 49 "Master/UI.SPA/Views/Agents/_Screenshot.cshtml"
    }

#line default
#line hidden
#nullable disable
            // Closes the outermost wrapper opened by the first class attribute.
            WriteLiteral("    \r\n</div>\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// These injected helpers are assigned before ExecuteAsync runs. Localizer supplies every
        /// caption in this panel.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IViewLocalizer Localizer { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IHtmlHelper<dynamic> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
