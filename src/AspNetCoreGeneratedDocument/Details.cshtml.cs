/*
 * Renders the details page for one process: localized headings, then a table with one row per
 * queue item in the model list, each showing created date, id, file name, status and finished
 * date. Rows whose status is finished in some way get a link that calls a browser-side script with
 * the item's Guid. The script fetches that item's result as JSON, builds HTML from its text
 * elements and table elements, and shows it in a jQuery UI dialog inside the `result_dialog`
 * container written below the table.
 */
namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Localization;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using EVVIVIO.Master.Common.Enums;
    using EVVIVIO.Master.IDP.Core.ViewModels;
    using Master.Shared;
    using Master.HtmlHelpers;

    /// <summary>
    /// Razor page whose model is the list of queue items to show. The list must not be null,
    /// because `foreach` over a null `Model` throws before any row is written.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"508203d3a4c569fa92b679287b64e89376579f7250f23b622a7d5b90cab3b770", @"/Views/IdpProcesses/Details.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"7a5b343b4cd338289665738ec54acd44758620ee6d8efd3ef026b3f15b0d5558", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/IdpProcesses/Details.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_IdpProcesses_Details : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<List<EVVIVIO.Master.IDP.Core.ViewModels.IdpQueueItemViewModel>>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Output follows the order of the Write and WriteLiteral calls, so moving a call moves its
        /// markup. Nothing here is awaited, and the method only appends to the page output.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n<h1>");
            Write(Localizer["IDP"]);
            WriteLiteral("</h1>\r\n<h4>");
            Write(Localizer["ProcessElements"]);
            WriteLiteral(" ");
            // A process name of Invoice is shown as "Invoice", with quotes. A null
            // `ViewBag.ProcessName` formats as an empty string and yields just the two quote
            // marks. Write HTML-encodes the formatted string.
            Write(string.Format("\"{0}\"", ViewBag.ProcessName));
            WriteLiteral("</h4>\r\n\r\n");
            // `.Value` passes the localized texts to TitleHelper.Title as plain strings rather
            // than LocalizedString objects.
            ViewData["Title"] = TitleHelper.Title(Localizer["IdpProcess"].Value, Localizer["Details"].Value);
            WriteLiteral("\r\n<div id=\"tablePartial\">\r\n    <table id=\"Table\" class=\"table\">\r\n        <caption>");
            Write(Localizer["Results"]);
            WriteLiteral("</caption>\r\n        <tr>\r\n            <th class=\"table-handler-first\">");
            Write(Localizer["Created"]);
            WriteLiteral("</th>\r\n            <th class=\"table-handler-others\">Id</th>\r\n            <th class=\"table-handler-others\">");
            Write(Localizer["File"]);
            WriteLiteral("</th>\r\n            <th class=\"table-handler-others\">");
            Write(Localizer["Status"]);
            WriteLiteral("</th>\r\n            <th class=\"table-handler-others\">");
            Write(Localizer["Finished"]);
            WriteLiteral("</th>\r\n            <th class=\"table-handler-others\">");
            Write(Localizer["Result"]);
            WriteLiteral("</th>\r\n        </tr>\r\n");
            // Each item becomes one table row, in list order. An empty list leaves only the header
            // row.
            foreach (var item in Model)
            {
                WriteLiteral("            <tr>\r\n                <td class=\"first-col-data\">\r\n                    ");
                Write(item.CreatedDate);
                WriteLiteral("\r\n                </td>\r\n                <td class=\"first-col-data\">\r\n                    ");
                Write(item.IdpQueueItemId);
                WriteLiteral("\r\n                </td>\r\n                <td class=\"first-col-data\">\r\n\r\n                    ");
                Write(item.FileName);
                WriteLiteral("\r\n\r\n                </td>\r\n                <td class=\"first-col-data\">\r\n\r\n                    ");
                Write(item.Status);
                WriteLiteral("\r\n\r\n                </td>\r\n                <td class=\"first-col-data\">\r\n                    ");
                Write(item.FinishedDate);
                WriteLiteral("\r\n                </td>\r\n                <td class=\"first-col-data\">\r\n");
                // Pending, Created and InProcess items get an empty span instead of a link. Every
                // other status, including any added to the enum later, gets the Show link, so the
                // result is only requested for items past those states.
                if (item.Status == IdpQueueItemStatus.Pending || item.Status == IdpQueueItemStatus.Created || item.Status == IdpQueueItemStatus.InProcess)
                {
                    WriteLiteral("                        <span></span>\r\n");
                }
                else
                {
                    WriteLiteral("                        <a href=\"#\"");
                    // Builds `onclick="return ShowQueueItemResult('<guid>');"`. Only `item.Guid`
                    // is a runtime value; the other parts are fixed text. The script function
                    // returns false, and that return value is what keeps the browser from
                    // following the `#` href.
                    BeginWriteAttribute("onclick", "\r\n                           onclick=\"", 1949, "\"", 2028, 4);
                    WriteAttributeValue("", 1987, "return", 1987, 6, true);
                    WriteAttributeValue(" ", 1993, "ShowQueueItemResult(\'", 1994, 22, true);
                    WriteAttributeValue("", 2015, item.Guid, 2015, 10, false);
                    WriteAttributeValue("", 2025, "\');", 2025, 3, true);
                    EndWriteAttribute();
                    WriteLiteral(">");
                    Write(Localizer["Show"]);
                    WriteLiteral("</a>\r\n");
                }
                WriteLiteral("                </td>\r\n            </tr>\r\n");
            }
            WriteLiteral("    </table>\r\n</div>\r\n\r\n<div id=\"result_dialog\"");
            // The dialog's title attribute comes from the localized Result text, and jQuery UI's
            // dialog uses this attribute as its caption.
            BeginWriteAttribute("title", " title=\"", 2177, "\"", 2205, 1);
            WriteAttributeValue("", 2185, Localizer["Result"], 2185, 20, false);
            EndWriteAttribute();
            // toHtmlText escapes any value by setting it as the text of a detached div and reading
            // back its HTML. Every server value placed into `resultHtml` by string concatenation
            // goes through it. ShowQueueItemResult sends a GET with the Guid as `queueItemId`.
            // Text elements are listed only when the array exists and is non-empty; the optional
            // chaining makes a missing array compare as undefined, which is not greater than 0.
            WriteLiteral(">\r\n    \r\n</div>\r\n\r\n<script>\r\n    function toHtmlText(value) {\r\n        return $(\'<div/>\').text(String(value)).html();\r\n    }\r\n\r\n    function ShowQueueItemResult(id) {\r\n        var jqxhr = $.get(\"/IdpProcesses/GetQueueItemResult?queueItemId=\" + id)\r\n            .done(function (data) {\r\n                var resultHtml = \'\';\r\n                if (data.textElements?.length > 0) {\r\n                    resultHtml += \'<span>");
            Write(Localizer["TextElements"]);
            WriteLiteral("</span>\' + \'<br/>\'\r\n                    resultHtml += \'<table><thead><tr><th>");
            Write(Localizer["Key"]);
            WriteLiteral("</th><th>");
            Write(Localizer["Value"]);
            // An element with one or more aiResults shows one "value : result; " line per result.
            // Otherwise its plain text is shown. Table elements are handled only when present and
            // non-empty, the same way.
            WriteLiteral("</th></tr></thead><tbody>\';\r\n\r\n                    data.textElements.forEach(element => {\r\n                        resultHtml += \'<tr><td>\' + toHtmlText(element.name) + \'</td><td>\';\r\n\r\n                        if (element.aiResults && element.aiResults.length > 0) {\r\n                            element.aiResults.forEach(aiResult => {\r\n                                resultHtml += toHtmlText(aiResult.value) + \' : \' + toHtmlText(aiResult.result) + \'; \' + \'<br/>\';\r\n                            });\r\n                        } else {\r\n                            resultHtml += toHtmlText(element.text); \r\n                        }\r\n\r\n                        resultHtml += \'</td></tr>\';\r\n                    });\r\n\r\n                    resultHtml += \'</tbody></table>\';\r\n                }\r\n\r\n                if (data.tableElements?.length > 0) {\r\n                    resultHtml += \'<span>");
            Write(Localizer["Tables"]);
            // Cells are grouped into an object keyed by row, then sorted by column within each
            // row. For example, cells (row 1, col 0), (row 0, col 1) and (row 0, col 0) give {0:
            // [col 1, col 0], 1: [col 0]}. After sorting, row 0 reads col 0 then col 1.
            // Object.entries returns integer-like keys in ascending order, so rows come out as 0
            // then 1. Cell text is set through textContent, which keeps it from being parsed as
            // markup.
            WriteLiteral("</span>\' + \'<br/>\'\r\n                    for (let tb of data.tableElements) {\r\n                        let docTableElement = document.createElement(\"table\");\r\n                        docTableElement.className = \"table-bordered table-responsive\";\r\n\r\n                        let groupedCellsByRow = tb.cells.reduce((acc, value) => {\r\n                            if (!acc[value.row]) {\r\n                                acc[value.row] = [];\r\n                            }\r\n\r\n                            acc[value.row].push(value);\r\n\r\n                            return acc;\r\n                        }, {});\r\n\r\n                        Object.entries(groupedCellsByRow).forEach(([key, value]) => {\r\n                            let rowElement = document.createElement(\"tr\");\r\n\r\n                            for (let cell of value.sort((a, b) => { return a.column - b.column; })) {\r\n                                let cellElement = document.createElement(\"td\");\r\n                                cellElement.textContent = cell.text;\r\n\r\n");
            // Each built table is turned back into an HTML string through outerHTML so it can be
            // appended to `resultHtml`. The dialog content is replaced on every call, so results
            // from an earlier click do not build up. A failed request only shows an alert and
            // leaves the dialog unchanged.
            WriteLiteral("                                rowElement.appendChild(cellElement);\r\n                            }\r\n\r\n                            docTableElement.appendChild(rowElement);\r\n                        });\r\n\r\n                        resultHtml += $(docTableElement).prop(\'outerHTML\');\r\n                    }\r\n\r\n                    resultHtml += \'<br/>\'\r\n                }\r\n\r\n                $(\"#result_dialog\").html(resultHtml);\r\n                $(\"#result_dialog\").dialog();\r\n\r\n                \r\n            })\r\n            .fail(function () {\r\n                alert(\"Data result error\");\r\n            })\r\n\r\n        return false;\r\n    }\r\n</script>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The page infrastructure assigns these injected services before ExecuteAsync runs. The
        /// `default!` initializers only satisfy nullable checks, and the page relies on Localizer
        /// being set by then.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IStringLocalizer<SharedResource> Localizer { get; private set; } = default!;
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<List<EVVIVIO.Master.IDP.Core.ViewModels.IdpQueueItemViewModel>> Html { get; private set; } = default!;
    }
}
