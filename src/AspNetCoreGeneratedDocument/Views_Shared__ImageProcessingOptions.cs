/*
 * Renders a partial view of image-processing options: a stylesheet link and a script tag, then a
 * panel with three collapsible groups (grayscale, binarization and alignment), each with an apply
 * checkbox, paired slider and number inputs, and a reset button. ExecuteAsync writes the markup in
 * document order, sending the link and script elements through tag helpers and filling titles and
 * tooltips from injected localizers. An inline script at the end defines the header toggle and
 * keeps each slider and its number box in step. The localizers and helpers are injected properties
 * that must be set before ExecuteAsync runs.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Localization;
    #nullable restore
    #line 1 "/Areas/IDP/Views/_ViewImports.cshtml"
    using Master;

    #line default
    #line hidden
    #line 2 "/Areas/IDP/Views/_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line 3 "/Areas/IDP/Views/_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line 4 "/Areas/IDP/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.Rendering;

    #line default
    #line hidden
    #line 5 "/Areas/IDP/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.TagHelpers;

    #line default
    #line hidden
    #line 6 "/Areas/IDP/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.SignalR;

    #line default
    #line hidden
    #line 7 "/Areas/IDP/Views/_ViewImports.cshtml"
    using Newtonsoft.Json;

    #line default
    #line hidden
#nullable disable
    // The SHA-256 checksums of the partial and of the _ViewImports it depends on let runtime
    // compilation tell whether either template changed. The Identifier metadata is the path by
    // which the view engine finds this page. CreateNewOnMetadataUpdate makes hot reload create a
    // new type instead of patching this one in place. The page model is ImageProcessingOptions,
    // though the markup below reads no model values.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"8c36e5ca06543c3d866ea8f2bbb824c6603ca25ac66f3905c3605658e4d385b5", @"/Views/Shared/_ImageProcessingOptions.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"7a5b343b4cd338289665738ec54acd44758620ee6d8efd3ef026b3f15b0d5558", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/_ImageProcessingOptions.cshtml")]
    #nullable restore
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared__ImageProcessingOptions : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<global::EVVIVIO.Master.IDP.Core.SerializationTypes.ImageProcessingOptions>
    #nullable disable
    {
        /// <summary>
        /// These attribute values are immutable HtmlStrings, so one static copy serves every render
        /// and every page instance; they are added to the tag helper contexts in ExecuteAsync.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("rel", new global::Microsoft.AspNetCore.Html.HtmlString("stylesheet"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("href", new global::Microsoft.AspNetCore.Html.HtmlString("~/css/IdpTemplates/idpImageProcessingOptions.css"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The src is app-relative with "~/", so it needs the URL resolution helper attached to the
        /// script element to become a real path.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("src", new global::Microsoft.AspNetCore.Html.HtmlString("~/js/IdpTemplate/ImageProcessingOptions.js"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context for the element currently inside a Begin/End pair; both the link and
        /// the script element reuse this one field in turn.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Runs the processors of all helpers added to a context; one runner serves both elements
        /// of this page.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Left null until the first tag helper element is rendered, so the scope manager is built
        /// only on first use.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            // Creates the manager on first access and binds it to this page's writing-scope
            // methods, so child content rendered inside a tag helper is buffered, not written
            // straight to the response.
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Reassigned per element with a new instance from CreateTagHelper, so properties set while
        /// processing the link cannot carry over to the script.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper;
        private global::Master.HtmlHelpers.AutoFileVersionTagHelper __Master_HtmlHelpers_AutoFileVersionTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page top to bottom: the link and script elements go through Begin, helper
        /// setup, RunAsync and End, and everything else is written as literal text or localized
        /// strings in between.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
            // SelfClosing keeps the link as a void element with no end tag; the empty lambda is
            // the element's child content, so there is nothing to render inside it.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("link", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "8c36e5ca06543c3d866ea8f2bbb824c6603ca25ac66f3905c3605658e4d385b57182", async() => {
                return;
            }
            );
            // Resolves the "~/" in the href against the application base path, so "~/css/..."
            // becomes a path rooted at the app.
            __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
            // The project's AutoFileVersionTagHelper is attached to the same element, so both
            // helpers run on one output.
            __Master_HtmlHelpers_AutoFileVersionTagHelper = CreateTagHelper<global::Master.HtmlHelpers.AutoFileVersionTagHelper>();
            __tagHelperExecutionContext.Add(__Master_HtmlHelpers_AutoFileVersionTagHelper);
            // Helpers and attributes must all be in the context before RunAsync, because the
            // helpers read and rewrite these attributes while processing.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            // Runs every attached helper's processors against the context's output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                // Only if no helper set the content is the child-content lambda run to fill it;
                // here that yields empty content.
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished tag, with whatever attributes the helpers left, to the response.
            Write(__tagHelperExecutionContext.Output);
            // Ends the scope opened by Begin; every Begin needs this End, or the nesting of later
            // tag helper elements would be wrong.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
            // StartTagAndEndTag writes both "<script>" and "</script>", since a self-closed script
            // tag is not valid HTML. This tag comes before the panel, so the script file loads
            // ahead of any reset button that uses its ImageProcessingOptions class.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "8c36e5ca06543c3d866ea8f2bbb824c6603ca25ac66f3905c3605658e4d385b58546", async() => {
                return;
            }
            );
            // New helper instances are made for the script element and attached the same way as
            // for the link.
            __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
            __Master_HtmlHelpers_AutoFileVersionTagHelper = CreateTagHelper<global::Master.HtmlHelpers.AutoFileVersionTagHelper>();
            __tagHelperExecutionContext.Add(__Master_HtmlHelpers_AutoFileVersionTagHelper);
            // Only src is added here; no rel applies to a script.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The panel's id, transformOptions, lets page scripts find the whole option set in one
            // container.
            WriteLiteral("\r\n\r\n<div class=\"idp-imgproc-panel\" id=\"transformOptions\">\r\n");
            // First group: the header's onclick calls toggleOptions, defined in the inline script
            // below, to open or close the group's body.
            WriteLiteral("    <!-- Блок: Градации серого -->\r\n    <div class=\"idp-opt-group\">\r\n        <div class=\"idp-opt-header\" onclick=\"toggleOptions(this)\">\r\n            <div>\r\n                <span class=\"idp-arrow\"></span>\r\n                <span class=\"idp-opt-title\">");
#nullable restore
#line 13 "/Areas/IDP/Views/Shared/_ImageProcessingOptions.cshtml"
                                       // The indexer returns a LocalizedString, and the cast turns
                                       // it into a plain string, which Write HTML-encodes. If the
                                       // key "Grayscale" has no entry, the key name itself is
                                       // shown.
                                       Write((string)SharedLocalizer["Grayscale"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n                <span class=\"idp-help\"");
            // The numbers are positions in the Razor template: the prefix ' title="' starts at
            // 838, and its 8 characters put the value at 846; 846 plus the value length 38 gives
            // 884, where the closing quote suffix starts. The final 1 is the count of value parts.
            BeginWriteAttribute("title", " title=\"", 838, "\"", 884, 1);
#nullable restore
#line 14 "/Areas/IDP/Views/Shared/_ImageProcessingOptions.cshtml"
// The false flag marks the value as non-literal, so the localized tooltip text is HTML-encoded
// inside the attribute.
WriteAttributeValue("", 846, SharedLocalizer["ConvertToGrayscale"], 846, 38, false);

#line default
#line hidden
#nullable disable
            // Closes the title attribute with its suffix quote; this must follow the single value
            // that BeginWriteAttribute announced.
            EndWriteAttribute();
            // Each weight has a slider and a number box in one idp-opt-row, both 0 to 1 in steps
            // of 0.1 (eleven positions) and starting at 0; the shared row is what the sync script
            // uses to pair them.
            WriteLiteral(">?</span>\r\n            </div>\r\n            <input type=\"checkbox\" class=\"idp-chk-apply\" id=\"grayscaleChBox\" elementNum=\"1\" />\r\n        </div>\r\n        <div class=\"idp-opt-body\" id=\"grayscaleOptContainer\">\r\n            <div class=\"idp-opt-row\">\r\n                <label>Red weight</label>\r\n                <div style=\"display: flex; gap: 5px;\">\r\n                    <input type=\"range\" id=\"grayscaleRedWeightRange\" defaultValue=\"0\" maxlength=\"3\" min=\"0\" max=\"1\" step=\"0.1\" value=\"0\" />\r\n                    <input type=\"number\" id=\"grayscaleRedWeightInput\" class=\"form-control only_positive_numbers\" maxlength=\"3\" min=\"0\" max=\"1\" step=\"0.1\" value=\"0\" />\r\n                </div>\r\n            </div>\r\n            <div class=\"idp-opt-row\">\r\n                <label>Green weight</label>\r\n                <div style=\"display: flex; gap: 5px;\">\r\n                    <input type=\"range\" id=\"grayscaleGreenWeightRange\" defaultValue=\"0\" min=\"0\" max=\"1\" step=\"0.1\" value=\"0\" />\r\n                    <input type=\"number\" id=\"grayscaleGree");
            // The reset button passes its own body container id, grayscaleOptContainer, to
            // resetToDefault of a fresh ImageProcessingOptions object from the loaded script file,
            // so each button names only its own group.
            WriteLiteral("nWeightInput\" class=\"form-control only_positive_numbers\" maxlength=\"3\" min=\"0\" max=\"1\" step=\"0.1\" value=\"0\" />\r\n                </div>\r\n            </div>\r\n            <div class=\"idp-opt-row\">\r\n                <label>Blue weight</label>\r\n                <div style=\"display: flex; gap: 5px;\">\r\n                    <input type=\"range\" id=\"grayscaleBlueWeightRange\" defaultValue=\"0\" min=\"0\" max=\"1\" step=\"0.1\" value=\"0\" />\r\n                    <input type=\"number\" id=\"grayscaleBlueWeightInput\" class=\"form-control only_positive_numbers\" maxlength=\"3\" min=\"0\" max=\"1\" step=\"0.1\" value=\"0\" />\r\n                </div>\r\n            </div>\r\n            <button type=\"button\" class=\"idp-btn-reset\" onclick=\"(new ImageProcessingOptions().resetToDefault('grayscaleOptContainer'));\" style=\"margin-right: 5px;\">");
#nullable restore
#line 44 "/Areas/IDP/Views/Shared/_ImageProcessingOptions.cshtml"
                                                                                                                // IViewLocalizer looks up "Reset" in resources for
                                                                                                                // this view, not the shared resource, and the result
                                                                                                                // is written as HTML content.
                                                                                                                Write(Localizer["Reset"]);

#line default
#line hidden
#nullable disable
            // The binarization group follows the same header, checkbox and body layout, with
            // elementNum 2 on its checkbox.
            WriteLiteral("</button>\r\n        </div>\r\n    </div>\r\n\r\n    <!-- Блок: Бинаризация -->\r\n    <div class=\"idp-opt-group\">\r\n        <div class=\"idp-opt-header\" onclick=\"toggleOptions(this)\">\r\n            <div>\r\n                <span class=\"idp-arrow\"></span>\r\n                <span class=\"idp-opt-title\">");
#nullable restore
#line 51 "/Areas/IDP/Views/Shared/_ImageProcessingOptions.cshtml"
                                       Write((string)SharedLocalizer["Binarization"]);

#line default
#line hidden
#nullable disable
            WriteLiteral(" <span class=\"idp-gray\"></span></span>\r\n                <span class=\"idp-help\"");
            // Same offset scheme as the grayscale tooltip: 3125 plus 8 gives the value start 3133,
            // and 3133 plus 33 gives the suffix position 3166.
            BeginWriteAttribute("title", " title=\"", 3125, "\"", 3166, 1);
#nullable restore
#line 52 "/Areas/IDP/Views/Shared/_ImageProcessingOptions.cshtml"
WriteAttributeValue("", 3133, SharedLocalizer["BinarizeImage"], 3133, 33, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The size inputs span 16 to 512 in whole steps and start at 50. Only the number boxes
            // carry ids, so anything reading these values by id reads the number box, which the
            // sync script keeps equal to the slider.
            WriteLiteral(">?</span>\r\n            </div>\r\n            <input type=\"checkbox\" class=\"idp-chk-apply\" id=\"binarizeChBox\" elementNum=\"2\" />\r\n        </div>\r\n        <div class=\"idp-opt-body\" id=\"binarizeOptContainer\">\r\n            <div class=\"idp-opt-row\">\r\n                <label>Size X</label>\r\n                <div style=\"display: flex; gap: 5px;\">\r\n                    <input type=\"range\" defaultValue=\"50\" min=\"16\" max=\"512\" step=\"1\" value=\"50\" />\r\n                    <input type=\"number\" id=\"binarizeSizeXInput\" class=\"form-control only_positive_numbers\" maxlength=\"3\" min=\"16\" max=\"512\" step=\"1\" value=\"50\" />\r\n                </div>\r\n            </div>\r\n            <div class=\"idp-opt-row\">\r\n                <label>Size Y</label>\r\n                <div style=\"display: flex; gap: 5px;\">\r\n                    <input type=\"range\" defaultValue=\"50\" min=\"16\" max=\"512\" step=\"1\" value=\"50\" />\r\n                    <input type=\"number\" id=\"binarizeSizeYInput\" class=\"form-control only_positive_numbers\" maxlength=\"3\" min=\"16\" max=\"512\" ");
            WriteLiteral("step=\"1\" value=\"50\" />\r\n                </div>\r\n            </div>\r\n            <div class=\"idp-opt-row\">\r\n                <label>Smooth X</label>\r\n                <div style=\"display: flex; gap: 5px;\">\r\n                    <input type=\"range\" defaultValue=\"5\" min=\"0\" max=\"250\" step=\"1\" value=\"5\" />\r\n                    <input type=\"number\" id=\"binarizeSmoothXInput\" class=\"form-control only_positive_numbers\" maxlength=\"3\" min=\"0\" max=\"250\" step=\"1\" value=\"5\" />\r\n                </div>\r\n            </div>\r\n            <div class=\"idp-opt-row\">\r\n                <label>Smooth Y</label>\r\n                <div style=\"display: flex; gap: 5px;\">\r\n                    <input type=\"range\" defaultValue=\"5\" min=\"0\" max=\"250\" step=\"1\" value=\"5\" />\r\n                    <input type=\"number\" id=\"binarizeSmoothYInput\" class=\"form-control only_positive_numbers\" maxlength=\"3\" min=\"0\" max=\"250\" step=\"1\" value=\"5\" />\r\n                </div>\r\n            </div>\r\n            <div class=\"idp-opt-row\">\r\n                <label>Score fu");
            // This last binarization row takes fractions from 0 to 1 in steps of 0.1, with the
            // number box starting at 0.5.
            WriteLiteral("nction</label>\r\n                <div style=\"display: flex; gap: 5px;\">\r\n                    <input type=\"range\" defaultValue=\"5\" min=\"0\" max=\"1\" step=\"0.1\" value=\"0.5\" />\r\n                    <input type=\"number\" id=\"binarizeScoreFractionInput\" class=\"form-control only_positive_numbers\" maxlength=\"3\" min=\"0\" max=\"1\" step=\"0.1\" value=\"0.5\" />\r\n                </div>\r\n            </div>\r\n            <button type=\"button\" class=\"idp-btn-reset\" onclick=\"(new ImageProcessingOptions().resetToDefault('binarizeOptContainer'));\">");
#nullable restore
#line 89 "/Areas/IDP/Views/Shared/_ImageProcessingOptions.cshtml"
                                                                                              Write(Localizer["Reset"]);

#line default
#line hidden
#nullable disable
            // The alignment group has margin-bottom 0, since it is the last group in the panel.
            WriteLiteral("</button>\r\n        </div>\r\n    </div>\r\n\r\n    <!-- Блок: Выравнивание -->\r\n    <div class=\"idp-opt-group\" style=\"margin-bottom:0;\">\r\n        <div class=\"idp-opt-header\" onclick=\"toggleOptions(this)\">\r\n            <div>\r\n                <span class=\"idp-arrow\"></span>\r\n                <span class=\"idp-opt-title\">");
#nullable restore
#line 96 "/Areas/IDP/Views/Shared/_ImageProcessingOptions.cshtml"
                                       Write((string)SharedLocalizer["Alignment"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n                <span class=\"idp-help\"");
            // 6148 plus the 8 characters of the prefix gives 6156, and 6156 plus 30 gives 6186 for
            // the closing quote.
            BeginWriteAttribute("title", " title=\"", 6148, "\"", 6186, 1);
#nullable restore
#line 97 "/Areas/IDP/Views/Shared/_ImageProcessingOptions.cshtml"
WriteAttributeValue("", 6156, SharedLocalizer["AlignImage"], 6156, 30, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The deskew rows limit search and reduction to 1 or 2 and the threshold to 0 to 4086,
            // starting at 130.
            WriteLiteral(">?</span>\r\n            </div>\r\n            <input type=\"checkbox\" class=\"idp-chk-apply\" id=\"deskewChBox\" elementNum=\"3\" />\r\n        </div>\r\n        <div class=\"idp-opt-body\" id=\"deskewOptContainer\">\r\n            <div class=\"idp-opt-row\">\r\n                <label>Red search</label>\r\n                <div style=\"display: flex; gap: 5px;\">\r\n                    <input type=\"range\" defaultValue=\"2\" min=\"1\" max=\"2\" step=\"1\" value=\"2\" />\r\n                    <input type=\"number\" id=\"deskewRedSearchInput\" class=\"form-control only_positive_numbers\" maxlength=\"1\" min=\"1\" max=\"2\" step=\"1\" value=\"2\" />\r\n                </div>\r\n            </div>\r\n            <div class=\"idp-opt-row\">\r\n                <label>Threshold value</label>\r\n                <div style=\"display: flex; gap: 5px;\">\r\n                    <input type=\"range\" defaultValue=\"130\" min=\"0\" max=\"4086\" step=\"1\" value=\"130\" />\r\n                    <input type=\"number\" id=\"deskewThresholdValueInput\" class=\"form-control only_positive_numbers\" maxlength=\"4\" min=\"0\" ");
            WriteLiteral("max=\"4086\" step=\"1\" value=\"130\" />\r\n                </div>\r\n            </div>\r\n            <div class=\"idp-opt-row\">\r\n                <label>Reduction</label>\r\n                <div style=\"display: flex; gap: 5px;\">\r\n                    <input type=\"range\" defaultValue=\"2\" min=\"1\" max=\"2\" step=\"1\" value=\"2\" />\r\n                    <input type=\"number\" id=\"deskewReductionInput\" class=\"form-control only_positive_numbers\" maxlength=\"3\" min=\"1\" max=\"2\" step=\"1\" value=\"2\" />\r\n                </div>\r\n            </div>\r\n            <div class=\"idp-opt-row\">\r\n                <label>Range</label>\r\n                <div style=\"display: flex; gap: 5px;\">\r\n                    <input type=\"range\" defaultValue=\"7.0\" min=\"0\" max=\"250\" step=\"1\" value=\"7.0\" />\r\n                    <input type=\"number\" id=\"deskewRangeInput\" class=\"form-control only_positive_numbers\" maxlength=\"4\" value=\"7.0\" min=\"0\" max=\"250\" step=\"1\" />\r\n                </div>\r\n            </div>\r\n            <div class=\"idp-opt-row\">\r\n                <label>");
            // Range and Delta take 0 to 250 in whole steps but start at 7.0 and 1.0. The reset
            // button passes deskewOptContainer so only this group is reset.
            WriteLiteral("Delta</label>\r\n                <div style=\"display: flex; gap: 5px;\">\r\n                    <input type=\"range\" defaultValue=\"1.0\" min=\"0\" max=\"250\" step=\"1\" value=\"1.0\" />\r\n                    <input type=\"number\" id=\"deskewDeltaInput\" class=\"form-control only_positive_numbers\" maxlength=\"4\" value=\"1.0\" min=\"0\" max=\"250\" step=\"1\" />\r\n                </div>\r\n            </div>\r\n            <button type=\"button\" class=\"idp-btn-reset\" onclick=\"(new ImageProcessingOptions().resetToDefault('deskewOptContainer'));\">");
#nullable restore
#line 118 "/Areas/IDP/Views/Shared/_ImageProcessingOptions.cshtml"
                                                                                                                 Write(Localizer["Reset"]);

#line default
#line hidden
#nullable disable
            // The script comes after all three groups, so querySelectorAll finds every idp-opt-row
            // when it runs. toggleOptions toggles the open class on the header's parent group and
            // rotates the arrow 180 degrees while open. Each row's two inputs copy their value to
            // each other on every input event, so dragging a slider to 0.3 writes "0.3" into its
            // box, and typing 0.7 moves the slider.
            WriteLiteral("</button>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n<script>\r\n    function toggleOptions(header) {\r\n        var group = header.parentElement;\r\n        group.classList.toggle('open');\r\n        var arrow = header.querySelector('.idp-arrow');\r\n        if (group.classList.contains('open')) arrow.style.transform = 'rotate(180deg)';\r\n        else arrow.style.transform = '';\r\n    }\r\n\r\n    // Слайдеры и числовые — синхронизировать\r\n    document.querySelectorAll('.idp-opt-row').forEach(row => {\r\n        let r = row.querySelector('input[type=range]');\r\n        let n = row.querySelector('input[type=number]');\r\n        if (r && n) {\r\n            r.addEventListener('input', () => n.value = r.value);\r\n            // r.addEventListener('mouseup', function () {\r\n            //     IdpTemplateHandler.OnImagePreviewClick('TemplateImageFile', 'TemplateImage');\r\n            // });\r\n            n.addEventListener('input', () => r.value = n.value);\r\n            // n.addEventListener('change', function () {\r\n            //     IdpTemp");
            // Ends the inline script; rows with only one of the two inputs get no sync handlers,
            // because both lookups must succeed.
            WriteLiteral("lateHandler.OnImagePreviewClick('TemplateImageFile', 'TemplateImage');\r\n            // });\r\n        }\r\n    });\r\n\r\n    // document.querySelectorAll('.idp-opt-row').forEach(row => {\r\n    //     let num = row.querySelector('input[type=number]');\r\n    //     let rng = row.querySelector('input[type=range]');\r\n    //     if (num) num.setAttribute('data-default', num.value);\r\n    //     if (rng) rng.setAttribute('data-default', rng.value);\r\n    // });\r\n</script>\r\n\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Every RazorInject property is filled by the view activator from dependency injection
        /// before ExecuteAsync, so the default! values are never read during a render.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Localization.IHtmlLocalizer<global::Master.Shared.SharedResource> SharedHtmlLocalizer { get; private set; } = default!;
        /// <summary>
        /// The string localizer for the shared resource gives the group titles and tooltip texts
        /// used above.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.Extensions.Localization.IStringLocalizer<global::Master.Shared.SharedResource> SharedLocalizer { get; private set; } = default!;
        /// <summary>
        /// The view-scoped localizer gives the Reset captions.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Localization.IViewLocalizer Localizer { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// The HTML helper is typed to the ImageProcessingOptions model, matching the page's
        /// generic argument.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<global::EVVIVIO.Master.IDP.Core.SerializationTypes.ImageProcessingOptions> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
