/*
 * Renders a queue statistics dashboard as two HTML panels filled from Model.Statistics: one for
 * current values and one for a chosen period. Before writing any markup, ExecuteAsync reads two
 * ViewData entries. The fast-filter list's "period-list" entry picks the localized period name
 * shown in the second header. The request settings supply the client time-zone offset used to
 * stamp the render time in the first header. Everything after that is a fixed sequence of literal
 * markup, localized labels and statistic values, so the output order is exactly the call order.
 * Both ViewData entries and Model.Statistics must be present before rendering starts, or it throws
 * partway.
 */
namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Localization;
#nullable restore
#line 1 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using DevExpress.Blazor;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using Master.Shared;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using EVVIVIO.Master.Common.Enums;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using Microsoft.AspNetCore.Components.QuickGrid;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using Master.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using EVVIVIO.Master.Common.Models.Entities;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using EVVIVIO.Master.Common.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using Master.Services;

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using Master.ViewModels;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using Master.ViewModels.DataQueueItems;

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using Microsoft.Extensions.Configuration;

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using Microsoft.FeatureManagement;

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using EVVIVIO.Master.Common.Filters;

#line default
#line hidden
#nullable disable
#nullable restore
#line 19 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
using System.Security.Claims;

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    /// <summary>
    /// The identifier metadata binds this class to the view path
    /// /Views/QueueItems/_QueueDashboard.cshtml, which is the name the view engine resolves when
    /// this partial is requested, and the generic argument makes DataQueueItemIndexViewModel the
    /// type of Model. CreateNewOnMetadataUpdate makes a hot-reload edit produce a new type rather
    /// than patching this one in place.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"5074bd0671a606b81a5be06d77dbef73c4ee38d60c9648d94ab8a83491bcf01a", @"/Views/QueueItems/_QueueDashboard.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"7a5b343b4cd338289665738ec54acd44758620ee6d8efd3ef026b3f15b0d5558", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/QueueItems/_QueueDashboard.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_QueueItems__QueueDashboard : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Master.ViewModels.DataQueueItems.DataQueueItemIndexViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole fragment synchronously into the page output; nothing is awaited, which
        /// is why warning 1998 is silenced around the method. An exception thrown partway, such as
        /// from a missing ViewData entry or a null Model.Statistics, stops rendering at that point.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#line 1 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
 

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line 4 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
    

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
    // When the key is absent the indexer yields null, the cast of null succeeds and the list is
    // null, which the next line tolerates. An entry of any other type makes this cast throw
    // InvalidCastException.
    List<FilterSetFastItem>? periodsFilters = (List<FilterSetFastItem>)ViewData["fastFilters"];
    // Only the first filter named "period-list" is used, and later duplicates are ignored. A null
    // list or no matching entry leaves chosenPeriodFilter null.
    FilterSetFastItem chosenPeriodFilter = periodsFilters?.FirstOrDefault(f => f.Name == "period-list");
    // Builds the suffix for the period header, including its leading space and parentheses,
    // because the header writes it straight after its label with no separator. The filter's Value
    // is used as a key into the shared localizer rather than shown raw. For example, a Value of
    // "Month" whose shared text is "Last month" yields " (Last month)". With no chosen filter the
    // "AllTime" resource is used instead. As a plain string, the result is HTML-encoded when
    // written.
    var periodTranslation = chosenPeriodFilter != null ? $" ({SharedLocalizer[chosenPeriodFilter.Value].Value})" : $" ({SharedLocalizer["AllTime"].Value})";


#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 9 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
// The key must match "RequestSetings" exactly as spelled. If the entry is absent, reading
// ClientTimeZoneOffset from the null result throws, so every caller of this partial has to supply
// it.
var clientTimeZoneOffset = ((RequestSettings)ViewData["RequestSetings"]).ClientTimeZoneOffset;

#line default
#line hidden
#nullable disable
            // Opens the current-values panel, whose light-blue header sets it apart from the grey
            // period panel further down.
            WriteLiteral("\r\n<div class=\"flex-shrink-0\" style=\"padding-inline-end: 5px\">\r\n    <div class=\"queue-details-table-header\" style=\"background-color: #deebf7;\">");
#nullable restore
#line 11 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                   // The header label and the timestamp are written as
                                                                                   // two pieces joined by the single-space literal that
                                                                                   // follows.
                                                                                   Write(Localizer["Statistics_Panel_Current_Values"]);

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
#nullable restore
#line 11 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                                                                          // The timestamp is taken when the view renders, not
                                                                                                                                          // when the statistics were gathered. It is passed
                                                                                                                                          // through the ToClientTime extension with the offset
                                                                                                                                          // from the request settings, so users with different
                                                                                                                                          // offsets see different clock times for the same
                                                                                                                                          // render instant.
                                                                                                                                          Write(DateTime.UtcNow.ToClientTime(clientTimeZoneOffset));

#line default
#line hidden
#nullable disable
            // Tiles that carry an id and the clickable classes are the interactive ones: New and
            // Processing here, plus Processed and the four outcome tiles in the period panel. The
            // average and SLA tiles carry neither, so they stay plain. Renaming an id changes what
            // any selector on it matches.
            WriteLiteral("</div>\r\n    <div style=\"display: flex;\">\r\n        <div id=\"currentValuesNew\" class=\"queue-details-table-cell-content queue-details-table-cell-content-clickable\" style=\"margin-right: 5px;\">\r\n            <label class=\"queue-details-table-cell-content-label clickable-element\">");
#nullable restore
#line 14 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                Write(Localizer["Statistics_Panel_New"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <label class=\"queue-details-table-cell-content-label-value clickable-element\">");
#nullable restore
#line 15 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                     // This is the first read of Model.Statistics, so a
                                                                                     // null Statistics throws here, after the header has
                                                                                     // already been written. The New and Processing
                                                                                     // counts come from the AllPeriod values, not from
                                                                                     // the selected period.
                                                                                     Write(Model.Statistics.NewCountAllPeriod);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n        </div>\r\n        <div id=\"currentValuesProcessing\" class=\"queue-details-table-cell-content queue-details-table-cell-content-clickable\" style=\"margin-right: 5px;\">\r\n            <label class=\"queue-details-table-cell-content-label clickable-element\">");
#nullable restore
#line 18 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                Write(Localizer["Statistics_Panel_Processing"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <label class=\"queue-details-table-cell-content-label-value clickable-element\">");
#nullable restore
#line 19 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                     Write(Model.Statistics.ProcessingCountAllPeriod);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n        </div>\r\n        <div class=\"queue-details-table-cell-content\" style=\"margin-right: 5px;\">\r\n            <label class=\"queue-details-table-cell-content-label\">");
#nullable restore
#line 22 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                            Write(Localizer["Statistics_Panel_Average_Time_in_Queue_24h"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <label class=\"queue-details-table-cell-content-label-value\">");
#nullable restore
#line 23 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                 // This panel mixes time spans. The counts are
                                                                 // AllPeriod values, while the averages and the SLA
                                                                 // count are DayPeriod values, matching the 24h in
                                                                 // their label keys.
                                                                 Write(Model.Statistics.AverageTimeInQueueDayPeriod);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n        </div>\r\n        <div class=\"queue-details-table-cell-content\" style=\"margin-right: 5px;\">\r\n            <label class=\"queue-details-table-cell-content-label\">");
#nullable restore
#line 26 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                            Write(Localizer["Statistics_Panel_Average_Processing_Time_24h"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <label class=\"queue-details-table-cell-content-label-value\">");
#nullable restore
#line 27 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                 Write(Model.Statistics.AverageProcessingTimeDayPeriod);

#line default
#line hidden
#nullable disable
            // The last tile of each row has no right margin, so the 5px gaps fall only between
            // tiles.
            WriteLiteral("</label>\r\n        </div>\r\n        <div class=\"queue-details-table-cell-content\">\r\n            <label class=\"queue-details-table-cell-content-label\">");
#nullable restore
#line 30 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                            Write(Localizer["Statistics_Panel_SLA_Total_Failed_Count_24h"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <label class=\"queue-details-table-cell-content-label-value\">");
#nullable restore
#line 31 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                 Write(Model.Statistics.SlaTotalFailedCountDayPeriod);

#line default
#line hidden
#nullable disable
            // Closes the current-values panel and opens the period panel. Its grey header holds
            // the period label followed directly by periodTranslation.
            WriteLiteral("</label>\r\n        </div>\r\n    </div>\r\n</div>\r\n<div class=\"flex-shrink-0\" style=\"padding-inline-end: 5px\">\r\n    <div class=\"queue-details-table-header\" style=\"background-color: #ededed;\">");
#nullable restore
#line 36 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                Write(Localizer["Statistics_Panel_Period"]);

#line default
#line hidden
#nullable disable
#nullable restore
#line 36 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                                                         // No literal separates this from the label above, so
                                                                                                                         // the leading space inside periodTranslation is the
                                                                                                                         // only gap between them.
                                                                                                                         Write(periodTranslation);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n    <div style=\"display: flex;\">\r\n        <div id=\"periodValuesProcessed\" class=\"queue-details-table-cell-content queue-details-table-cell-content-clickable\" style=\"margin-right: 5px;\">\r\n            <label class=\"queue-details-table-cell-content-label clickable-element\">");
#nullable restore
#line 39 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                Write(Localizer["Statistics_Panel_Processed"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <label class=\"queue-details-table-cell-content-label-value clickable-element\" style=\"color: #3c609e\">");
#nullable restore
#line 40 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                                       // The Processed count is drawn in blue, unlike the
                                                                                                       // uncoloured values in the current-values panel.
                                                                                                       Write(Model.Statistics.ProcessedCountForPeriod);

#line default
#line hidden
#nullable disable
            // A 250px container with its border turned off stacks the four outcome tiles as two
            // centered rows of two. The first row holds business errors and timeouts, the second
            // technical errors and cancellations. Only the left tile of each row gets a right
            // margin.
            WriteLiteral("</label>\r\n        </div>\r\n        <div class=\"queue-details-table-cell-content-container\" style=\"display: block; border: none; width: 250px; margin-right: 5px;\">\r\n            <div style=\"display: flex; align-items: center; justify-content: center; margin-bottom: 5px;\">\r\n                <div id=\"periodValuesBusinessErrors\" class=\"queue-details-table-cell-content queue-details-table-cell-content-clickable queue-details-table-cell-content-container-element\" style=\"margin-right: 5px;\">\r\n                    <label class=\"queue-details-table-cell-content-label clickable-element\" style=\"margin-bottom: 0;\">");
#nullable restore
#line 43 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                                                        Write(Localizer["Statistics_Panel_Business_Errors"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                    <label class=\"queue-details-table-cell-content-label-value clickable-element\" style=\"color: #c10505\">");
#nullable restore
#line 44 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                                               // Each outcome count has its own text colour: red
                                                                                                               // for business errors, grey for timeouts and
                                                                                                               // cancellations, and amber for technical errors.
                                                                                                               Write(Model.Statistics.BusinessErrorCountForPeriod);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                </div>\r\n                <div id=\"periodValuesTimedOut\" class=\"queue-details-table-cell-content queue-details-table-cell-content-clickable queue-details-table-cell-content-container-element\">\r\n                    <label class=\"queue-details-table-cell-content-label clickable-element\" style=\"margin-bottom: 0;\">");
#nullable restore
#line 46 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                                                   Write(Localizer["Statistics_Panel_Timeout"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                    <label class=\"queue-details-table-cell-content-label-value clickable-element\" style=\"color: #7c7777\">");
#nullable restore
#line 47 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                                               Write(Model.Statistics.TimeoutCountForPeriod);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                </div>\r\n            </div>\r\n            <div style=\"display: flex; align-items: center; justify-content: center;\">\r\n                <div id=\"periodValuesTechnicalErrors\" class=\"queue-details-table-cell-content queue-details-table-cell-content-clickable queue-details-table-cell-content-container-element\" style=\"margin-right: 5px;\">\r\n                    <label class=\"queue-details-table-cell-content-label clickable-element\" style=\"margin-bottom: 0;\">");
#nullable restore
#line 51 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                                                        Write(Localizer["Statistics_Panel_Technical_Errors"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                    <label class=\"queue-details-table-cell-content-label-value clickable-element\" style=\"color: #c49916\">");
#nullable restore
#line 52 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                                               Write(Model.Statistics.TechnicalErrorCountForPeriod);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                </div>\r\n                <div id=\"periodValuesCanceled\" class=\"queue-details-table-cell-content queue-details-table-cell-content-clickable queue-details-table-cell-content-container-element\">\r\n                    <label class=\"queue-details-table-cell-content-label clickable-element\" style=\"margin-bottom: 0;\">");
#nullable restore
#line 54 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                                                   Write(Localizer["Statistics_Panel_Canceled"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                    <label class=\"queue-details-table-cell-content-label-value clickable-element\" style=\"color: #7c7777\">");
#nullable restore
#line 55 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                                                               Write(Model.Statistics.CanceledCountForPeriod);

#line default
#line hidden
#nullable disable
            // After the outcome container come the ForPeriod averages and the ForPeriod SLA count.
            // They sit under the header that names the chosen period, while their DayPeriod
            // counterparts appear in the first panel.
            WriteLiteral("</label>\r\n                </div>\r\n            </div>\r\n        </div>\r\n        <div class=\"queue-details-table-cell-content\" style=\"margin-right: 5px;\">\r\n            <label class=\"queue-details-table-cell-content-label\">");
#nullable restore
#line 60 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                            Write(Localizer["Statistics_Panel_Average_Time_in_Queue_for_Period"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <label class=\"queue-details-table-cell-content-label-value\">");
#nullable restore
#line 61 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                 Write(Model.Statistics.AverageTimeInQueueForPeriod);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n        </div>\r\n        <div class=\"queue-details-table-cell-content\" style=\"margin-right: 5px;\">\r\n            <label class=\"queue-details-table-cell-content-label\">");
#nullable restore
#line 64 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                            Write(Localizer["Statistics_Panel_Average_Processing_Time_for_Period"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <label class=\"queue-details-table-cell-content-label-value\">");
#nullable restore
#line 65 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                 Write(Model.Statistics.AverageProcessingTimeForPeriod);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n        </div>\r\n        <div class=\"queue-details-table-cell-content\">\r\n            <label class=\"queue-details-table-cell-content-label\">");
#nullable restore
#line 68 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                            Write(Localizer["Statistics_Panel_SLA_Total_Failed_Count_for_Period"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <label class=\"queue-details-table-cell-content-label-value\">");
#nullable restore
#line 69 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"
                                                                 Write(Model.Statistics.SlaTotalFailedCountForPeriod);

#line default
#line hidden
#nullable disable
            // The fragment ends with two sibling panels and no wrapper around them. Their
            // flex-shrink-0 class only takes effect when the including page places them inside a
            // flex container.
            WriteLiteral("</label>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
#nullable restore
#line 73 "C:\Git\ePIX\src\Presentation\Client.WebApp.Master\Views\QueueItems\_QueueDashboard.cshtml"

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set from dependency injection by the page activator before ExecuteAsync runs; the
        /// default! initializer only silences nullable warnings. This localizer reads the shared
        /// resource and, in this view, supplies only the period names.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.Extensions.Localization.IStringLocalizer<Master.Shared.SharedResource> SharedLocalizer { get; private set; } = default!;
        /// <summary>
        /// The view localizer resolves the Statistics_Panel_* keys against resources tied to this
        /// view's path rather than the shared resource.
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
        /// Typed to DataQueueItemIndexViewModel to match the model type of the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Master.ViewModels.DataQueueItems.DataQueueItemIndexViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
