/*
 * Renders static markup for a queue-items selection toolbar and two alert boxes, each starting
 * with the hidden class. Localized text from the shared HTML localizer is the only content that
 * varies. The toolbar shows a checked checkbox, a selected-count label whose number starts at 0,
 * and clone and cancel links. The first alert is a status box with an empty message and a close
 * button. The second is a dialog with an empty title and message, a hidden details link, and
 * continue and cancel buttons. Since every count, title and message is left at zero or empty, the
 * element ids are the only handle for filling them in later.
 */
namespace AspNetCoreGeneratedDocument
{
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Localization;
#nullable restore
#line 1 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_SelectionBlock.cshtml"
using Microsoft.FeatureManagement;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_SelectionBlock.cshtml"
using Master.FeatureGates;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\_ViewImports.cshtml"
using Master.WebApp.TagHelpers;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// Binds this class to /Views/QueueItems/_SelectionBlock.cshtml. Its model type is dynamic, and
    /// the markup never reads a model.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"d815a281e3eb21a7b2b1f4448f70d3115b46e63b79aa3e6f15071644cb7d2c9e", @"/Views/QueueItems/_SelectionBlock.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"7a5b343b4cd338289665738ec54acd44758620ee6d8efd3ef026b3f15b0d5558", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/QueueItems/_SelectionBlock.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_QueueItems__SelectionBlock : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes all markup in one synchronous pass; apart from the localized strings, which
        /// follow the request culture, nothing varies between requests.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The toolbar is styled with the delete-selection-block classes, but every id in it
            // starts with select-selection, so restyling and id lookups are independent of each
            // other.
            WriteLiteral("\r\n<div id=\"select-selection-block\" class=\"delete-selection-block hidden\">\r\n    <div class=\"delete-selection-block-info\">\r\n        <input type=\"checkbox\" id=\"select-selection-block-checkbox\" class=\"delete-selection-block-checkbox\" checked />\r\n        <span id=\"select-selection-block-label\" class=\"delete-selection-block-label\">\r\n            ");
#nullable restore
#line 10 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_SelectionBlock.cshtml"
       Write(Localizer["SelectedCountLabel"]);

#line default
#line hidden
#nullable disable
            // The selected count starts as the literal 0. The clone and cancel anchors have no
            // href and carry onclick="return false;", so a click triggers no default link action.
            WriteLiteral(" <span id=\"select-selection-items-selected\">0</span>\r\n        </span>\r\n    </div>\r\n    <div class=\"delete-selection-block-actions\">\r\n        <a onclick=\"return false;\" id=\"select-selection-btn-clone\" class=\"selection-action-btn selection-action-btn-clone\">\r\n            <span class=\"selection-action-btn-icon-area\">\r\n                <i class=\"clone-selection-btn-icon\"></i>\r\n            </span>\r\n            <span>");
#nullable restore
#line 17 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_SelectionBlock.cshtml"
             Write(Localizer["DuplicateButton"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n        </a>\r\n\r\n        <a onclick=\"return false;\" id=\"select-selection-btn-cancel\" class=\"selection-action-btn selection-action-btn-cancel\">\r\n            <span class=\"selection-action-btn-icon-area\">\r\n                <i class=\"cancel-selection-btn-icon\"></i>\r\n            </span>\r\n            <span>");
#nullable restore
#line 24 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_SelectionBlock.cshtml"
             Write(Localizer["CancelButton"]);

#line default
#line hidden
#nullable disable
            // The result alert uses role="status", so assistive technology can announce its
            // message without moving focus; its message div is empty until something sets it by
            // id.
            WriteLiteral(@"</span>
        </a>
    </div>
</div>

<div id=""queue-items-action-result-alert"" class=""queue-items-action-alert queue-items-action-alert--result hidden"" role=""status"">
    <div class=""queue-items-action-alert-main"">
        <div class=""queue-items-action-alert-icon"">
            <i></i>
        </div>
        <div class=""queue-items-action-alert-content"">
            <div id=""queue-items-action-result-alert-message"" class=""queue-items-action-alert-message""></div>
        </div>
    </div>
    <button id=""queue-items-action-result-alert-close""
            type=""button""
            class=""queue-items-action-alert-close""");
            // Writes the close button's aria-label in parts: the opening text first, then one
            // value part (the count 1), then the closing quote from EndWriteAttribute. The button
            // has no visible content, so this label is its only accessible name.
            BeginWriteAttribute("aria-label", "\r\n            aria-label=\"", 1890, "\"", 1935, 1);
#nullable restore
#line 39 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_SelectionBlock.cshtml"
WriteAttributeValue("", 1916, Localizer["Close"], 1916, 19, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The second alert is marked role="dialog" and carries continue and cancel buttons.
            // Its details link has its own hidden class, so it stays hidden even after the alert
            // itself is shown.
            WriteLiteral(">\r\n    </button>\r\n</div>\r\n\r\n<div id=\"queue-items-action-alert\" class=\"queue-items-action-alert hidden\" role=\"dialog\">\r\n    <div class=\"queue-items-action-alert-main\">\r\n        <div class=\"queue-items-action-alert-icon\">\r\n            <i></i>\r\n        </div>\r\n        <div class=\"queue-items-action-alert-content\">\r\n            <div id=\"queue-items-action-alert-title\" class=\"queue-items-action-alert-title\"></div>\r\n            <div class=\"queue-items-action-alert-description\">\r\n                <span id=\"queue-items-action-alert-message\" class=\"queue-items-action-alert-message\"></span>\r\n                <a onclick=\"return false;\"\r\n                   id=\"queue-items-action-alert-details\"\r\n                   class=\"queue-items-action-alert-details hidden\"></a>\r\n            </div>\r\n        </div>\r\n    </div>\r\n    <div class=\"queue-items-action-alert-actions\">\r\n        <button id=\"queue-items-action-alert-continue\" type=\"button\" class=\"queue-items-action-alert-continue\">\r\n            ");
#nullable restore
#line 61 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_SelectionBlock.cshtml"
       Write(Localizer["Continue"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </button>\r\n        <button id=\"queue-items-action-alert-cancel\" type=\"button\" class=\"queue-items-action-alert-cancel\">\r\n            ");
#nullable restore
#line 64 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_SelectionBlock.cshtml"
       Write(Localizer["Cancel"]);

#line default
#line hidden
#nullable disable
            // Closes the dialog's button row and the dialog, the last of the three top-level
            // blocks in this fragment.
            WriteLiteral("\r\n        </button>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected before rendering. This is an HTML localizer over the shared resource, so every
        /// key here, including Close, Continue and Cancel, is resolved there rather than in
        /// view-specific resources and is written as HTML content.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Localization.IHtmlLocalizer<Master.Shared.SharedResource> Localizer { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
