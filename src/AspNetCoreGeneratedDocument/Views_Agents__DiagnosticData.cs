/*
 * Renders the agent diagnostic panel as HTML in one of two layouts, chosen by whether ViewData
 * holds a non-null "AgentId". With no id, the markup is a dismissible modal with modal-content,
 * modal-header, close buttons and a footer. With an id, it is a page-style container whose header
 * block is sticky and whose body scrolls. Headings, labels and column titles come from the
 * injected view localizer, and the two count selectors come from DropDownLiner. Value cells, table
 * bodies and the heading are rendered empty; their element ids are the only hooks to them.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Localization;
    using System.Text.Json;
    using Master;
    using Microsoft.AspNetCore.Html;
#nullable restore
    #line 1 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
using Microsoft.AspNetCore.Html;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"92e91d55cf41e0a13e06be096f71b10cc1cc1c58d48d0ed9758cd452e58cf5fc", @"/Views/Agents/_DiagnosticData.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"7a5b343b4cd338289665738ec54acd44758620ee6d8efd3ef026b3f15b0d5558", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Agents/_DiagnosticData.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Agents__DiagnosticData : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// Writes the whole panel top to bottom into the page output. It contains no awaits, so it
        /// finishes synchronously and returns a completed task. Every layout check below reads the
        /// same agentId local.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 3 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
  
    // The ViewData indexer yields null when the key is absent, so a caller that never sets
    // "AgentId" gets the modal layout. Any non-null value, even an empty string, selects the
    // container layout.
    var agentId = ViewData["AgentId"];
    var topConsumingProcesses = new HtmlString(Localizer["TopConsumingProcesses"].Value);
    var lastMessagesFromSystemEventLog = new HtmlString(Localizer["LastMessagesFromSystemEventLog"].Value);
    var lastMessagesFromApplicationEventLog = new HtmlString(Localizer["LastMessagesFromApplicationEventLog"].Value);

#line default
#line hidden
#nullable disable
            // The hidden input is rendered with an id but no value.
            WriteLiteral("\r\n<input id=\"DiagnosticAgentId\" type=\"hidden\" />\r\n\r\n<div");
            // Opens a class attribute built from one computed part. The value written next is
            // HTML-encoded because it is passed as non-literal.
            BeginWriteAttribute("class", " class=\"", 814, "\"", 903, 1);
#nullable restore
#line 13 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
// Outermost wrapper: modal-content styling in modal mode, a fluid container otherwise.
WriteAttributeValue("", 822, agentId == null ? "modal-content agent-diagnostic-content" : "container-fluid", 822, 81, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n    <div");
            BeginWriteAttribute("class", " class=\"", 917, "\"", 967, 1);
#nullable restore
#line 15 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
// In modal mode the empty string leaves this header wrapper without any class, so it is sticky
// only in the container layout.
WriteAttributeValue("", 925, agentId != null ? "sticky-top" : "", 925, 42, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n        <div");
            BeginWriteAttribute("class", " class=\"", 985, "\"", 1090, 1);
#nullable restore
#line 17 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
WriteAttributeValue("", 993, agentId == null ? "modal-header agent-diagnostic-header" : "row diagnostic-information-header", 993, 97, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // The h5 is emitted empty; its id is the only hook for setting the title.
            WriteLiteral(">\r\n            \r\n            <h5 id=\"diagnosticInformationHeader\"></h5>\r\n\r\n");
#nullable restore
#line 21 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
             // This uses the same null test as the class choices above. The × close button, which
             // dismisses through Bootstrap's data-bs-dismiss, exists only in the modal layout.
             if (agentId == null)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button type=\"button\" class=\"close\" data-bs-dismiss=\"modal\" aria-label=\"Close\">\r\n                    <span aria-hidden=\"true\">&times;</span>\r\n                </button>\r\n");
#nullable restore
#line 25 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n        \r\n        <div");
            BeginWriteAttribute("class", " class=\"", 1456, "\"", 1566, 1);
#nullable restore
#line 28 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
// Second header row, holding the count selectors and the screenshot button. It takes modal-header
// styling in modal mode and grid row styling otherwise.
WriteAttributeValue("", 1464, agentId == null ? "modal-header agent-diagnostic-counters-header" : "row agent-diagnostic-counters", 1464, 102, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            \r\n            <div class=\"agent-diagnostic-dropdown-div-first\">");
#nullable restore
#line 30 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                                       // Each label and its dropdown sit in sibling divs.
                                                       // Only the first label div uses the -first class
                                                       // variant.
                                                       Write(Localizer["ProcessesCount"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n            <div class=\"agent-diagnostic-dropdown-div\">");
#nullable restore
#line 31 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                                  // DropDownLiner writes straight to the output at
                                                  // this point, so the select lands inside the div
                                                  // opened just above. Its element id and form name
                                                  // are both "ProcessCounter".
                                                  DropDownLiner(id: "ProcessCounter", maxCount: 10);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n            <div class=\"agent-diagnostic-dropdown-div\">");
#nullable restore
#line 32 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                                  Write(Localizer["LogsCount"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n            <div class=\"agent-diagnostic-dropdown-div\">");
#nullable restore
#line 33 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                                  // Same ten-option selector as above, named and
                                                  // identified "LogCounter".
                                                  DropDownLiner(id: "LogCounter", maxCount: 10);

#line default
#line hidden
#nullable disable
            // Only the id DiagnosticScreenshot and the localized caption are rendered. The button
            // carries no handler attribute in this markup.
            WriteLiteral("</div>\r\n\r\n            <div class=\"agent-diagnostic-dropdown-div\">\r\n                <button id=\"DiagnosticScreenshot\" type=\"button\" class=\"btn btn-primary agent-screenshot-button\">");
#nullable restore
#line 36 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                                                                                          Write(Localizer["Open_screenshot"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n            </div>\r\n\r\n        </div>\r\n\r\n    </div>\r\n    \r\n    <div");
            BeginWriteAttribute("class", " class=\"", 2262, "\"", 2347, 1);
#nullable restore
#line 42 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
// Body wrapper: modal-body styling in modal mode. In the container layout it is a vertically
// scrolling block beneath the sticky header.
WriteAttributeValue("", 2270, agentId == null ? "modal-body agent-diagnostic-body" : "overflow-y-scroll", 2270, 77, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n        <div>\r\n            <table class=\"agent-diagnostic-table\">\r\n                <tr>\r\n                    <td><b>");
#nullable restore
#line 47 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                      Write(Localizer["AllocatedMemoryPercent"]);

#line default
#line hidden
#nullable disable
            // The AllocatedMemoryPercent span and the process table body are emitted empty. The
            // header column widths, col-md-9 and col-md-3, add up to the twelve units of a
            // Bootstrap grid row.
            WriteLiteral("</b></td>\r\n                    <td><span id=\"AllocatedMemoryPercent\" class=\"agent-diagnostic-digit-value\"></span></td>\r\n                </tr>\r\n            </table>\r\n        </div>\r\n\r\n        <div>\r\n            <div id=\"TopConsumingProcessesTitle\"></div>\r\n            <table id=\"TopConsumingProcesses\" class=\"agent-diagnostic-table\">\r\n                <thead>\r\n                    <tr>\r\n                        <th class=\"col-md-9\">");
#nullable restore
#line 56 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                        Write(Localizer["ConsumingProcessName"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\r\n                        <th class=\"col-md-3 agent-diagnostic-digit-header\">");
#nullable restore
#line 57 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                                                      Write(Localizer["ConsumingProcesWorkingSetSize"]);

#line default
#line hidden
#nullable disable
            // System event log table with five localized headers, widths 1+1+1+2+7 = 12 grid
            // units. The same layout is repeated for the application log below.
            WriteLiteral("</th>\r\n                    </tr>\r\n                </thead>\r\n                <tbody></tbody>\r\n            </table>\r\n        </div>\r\n\r\n        <div>\r\n            <div id=\"LastMessagesFromSystemEventLogTitle\"></div>\r\n            <table id=\"LastMessagesFromSystemEventLog\" class=\"agent-diagnostic-table\">\r\n                <thead>\r\n                    <tr>\r\n                        <th class=\"col-md-1\">");
#nullable restore
#line 67 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                        Write(Localizer["RecordNumber"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\r\n                        <th class=\"col-md-1\">");
#nullable restore
#line 68 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                        Write(Localizer["TimeGenerated"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\r\n                        <th class=\"col-md-1\">");
#nullable restore
#line 69 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                        Write(Localizer["EventType"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\r\n                        <th class=\"col-md-2\">");
#nullable restore
#line 70 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                        Write(Localizer["SourceName"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\r\n                        <th class=\"col-md-7\">");
#nullable restore
#line 71 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                        Write(Localizer["Message"]);

#line default
#line hidden
#nullable disable
            // Application event log table, identical in columns and widths to the system log
            // table.
            WriteLiteral("</th>\r\n                    </tr>\r\n                </thead>\r\n                <tbody></tbody>\r\n            </table>\r\n        </div>\r\n\r\n        <div>\r\n            <div id=\"LastMessagesFromApplicationEventLogTitle\"></div>\r\n            <table id=\"LastMessagesFromApplicationEventLog\" class=\"agent-diagnostic-table\">\r\n                <thead>\r\n                    <tr>\r\n                        <th class=\"col-md-1\">");
#nullable restore
#line 81 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                        Write(Localizer["RecordNumber"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\r\n                        <th class=\"col-md-1\">");
#nullable restore
#line 82 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                        Write(Localizer["TimeGenerated"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\r\n                        <th class=\"col-md-1\">");
#nullable restore
#line 83 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                        Write(Localizer["EventType"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\r\n                        <th class=\"col-md-2\">");
#nullable restore
#line 84 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                        Write(Localizer["SourceName"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\r\n                        <th class=\"col-md-7\">");
#nullable restore
#line 85 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                        Write(Localizer["Message"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</th>\r\n                    </tr>\r\n                </thead>\r\n                <tbody></tbody>\r\n            </table>\r\n        </div>\r\n\r\n    </div>\r\n\r\n");
#nullable restore
#line 95 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
     // Footer with a second Close button, shown only in the modal layout to mirror the header
     // close button.
     if (agentId == null)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"modal-footer agent-diagnostic-footer\">\r\n            <button type=\"button\" class=\"btn btn-secondary\" data-bs-dismiss=\"modal\">");
#nullable restore
#line 98 "/Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
                                                                                  Write(Localizer["Close"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n        </div>\r\n");
#nullable restore
#line 100 "Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
    }

#line default
#line hidden
#nullable disable
            // Closes the outermost wrapper div opened by the first class attribute.
            WriteLiteral("\r\n</div>\r\n");
        }
        #pragma warning restore 1998

        #nullable restore
        #line 102 "Master/UI.SPA/Views/Agents/_DiagnosticData.cshtml"
 
    /// <summary>
    /// Writes a select whose options are multiples of ten from 10 up to maxCount × 10.
    /// Enumerable.Range(1, maxCount) gives 1..maxCount, and appending "0" to each turns 1, 2, …, 10
    /// into "10", "20", …, "100" when maxCount is 10. Text and Value are the same string, and the
    /// list marks no item as selected. A maxCount of 0 yields an empty select; a negative value
    /// makes Enumerable.Range throw.
    /// </summary>
    private void DropDownLiner(string id, int maxCount)
    {
        // The anonymous object sets the element id to the same name and adds the form-control and
        // dropdown classes.
        Write(Html.DropDownList(id, Enumerable.Range(1, maxCount).Select(x => x + "0").Select(x => new SelectListItem { Text = x, Value = x }).ToList(), new { @id = id, @class = "form-control agent-diagnostic-dropdown" }));
    }

#line default
#line hidden
#nullable disable
        #nullable restore
        /// <summary>
        /// These injected helpers start as default! and are assigned before ExecuteAsync runs.
        /// Localizer supplies every caption, and Html backs DropDownLiner.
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
