#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Master;
    using Master.Models;
    using Master.Models.Enums;

    #line default
    #line hidden
    #nullable restore
    /// <summary>
    /// Quick-filter bar for list pages bound to IndexViewModel. Which controls appear depends only
    /// on Model.ControllerName, matched by exact, case-sensitive comparison or by substring, so
    /// "audit" would not match "Audit".
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"24525dc1d8baf3fcf7f9d1f13e27c9133023d3a827e5b5e43d68d11258ddc268", @"/Views/Shared/FastFilters/_Panel.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA256", @"49f01714d1a75dece29ed68def8f56dbe5d050efca06709db62f098e8af68e4d", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/FastFilters/_Panel.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_FastFilters__Panel : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Master.ViewModels.IndexViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Reads the three filter lists from ViewData, picks the controls that fit
        /// Model.ControllerName, then writes the apply and clear buttons. Model, ControllerName and
        /// SortViewModel are dereferenced without checks, so all must be non-null.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line 11 "/Views/Shared/FastFilters/_Panel.cshtml"

    List<FilterSet> filterSets;
    // The entry must be a List<FilterSet> or absent, and any other type throws
    // InvalidCastException at the cast. OrderByDescending puts the highest Id first into a new
    // list and leaves the list held in ViewData in its own order.
    if (ViewData["filterSets"] != null)
    {
        filterSets = ((List<FilterSet>)ViewData["filterSets"]).OrderByDescending(f => f.Id).ToList();
    }
    else
    {
        filterSets = new List<FilterSet>();
    }

    List<FilterSetItem> filters;
    // The entry must be a List<FilterSetItem> or absent. Absent yields an empty list, and any
    // other type throws at the cast.
    if (ViewData["filters"] != null)
    {
        filters = ((List<FilterSetItem>)ViewData["filters"] ?? new List<FilterSetItem>());
    }
    else
    {
        filters = new List<FilterSetItem>();
    }

    var currFiltersLength = filters.Count;

    List<FilterSetFastItem> fastFilters;
    // The entry must be a List<FilterSetFastItem> or absent. Absent yields an empty list, so every
    // lookup below returns null and only the unfilled controls render.
    if (ViewData["fastFilters"] != null)
    {
        fastFilters = ((List<FilterSetFastItem>)ViewData["fastFilters"] ?? new List<FilterSetFastItem>());
    }
    else
    {
        fastFilters = new List<FilterSetFastItem>();
    }

    // A fast filter counts as set only when its Value is non-null and not the string "0". "0" is
    // treated as the unselected value.
    var notInitialFastFilters = fastFilters.Where(i => i.Value != null && i.Value != "0").ToList();
    var currNotInitialFastFiltersLength = notInitialFastFilters.Count;

    // Each lookup takes the first entry with that exact name, so later entries with a duplicate
    // name are ignored. An absent name gives null, and every block below tests for that before
    // reading Id or Value. These names must match the name attributes and name arguments written
    // further down.
    var fastFilter = fastFilters.FirstOrDefault(f => f.Name == "fast-search-field");
    var fastPeriodFilter = fastFilters.FirstOrDefault(f => f.Name == "period-list");
    var fastAgentFilter = fastFilters.FirstOrDefault(f => f.Name == "agent-id");
    var fastSearchStatus = fastFilters.FirstOrDefault(f => f.Name == "fast-search-status");
    var fastSearchGroups = fastFilters.FirstOrDefault(f => f.Name == "fast-search-groups");
    var fastSearchProcesses = fastFilters.FirstOrDefault(f => f.Name == "fast-search-processes");
    var fastSearchScheduleMode = fastFilters.FirstOrDefault(f => f.Name == "fast-search-schedule-mode");
    var fastLoggableAction = fastFilters.FirstOrDefault(f => f.Name == "audit-loggable-action");
    var fastSearchTask = fastFilters.FirstOrDefault(f => f.Name == "fast-search-tasks");
    var fastSearchTaskHistoryId = fastFilters.FirstOrDefault(f => f.Name == "task-history-ids");
    var fastSearchTaskStatus = fastFilters.FirstOrDefault(f => f.Name == "fast-search-task-status");
    var fastSearchQueueItemTask = fastFilters.FirstOrDefault(f => f.Name == "fast-search-queue-item-task");
    var fastSearchProcessHistoryId = fastFilters.FirstOrDefault(f => f.Name == "fast-search-process-history-id");
    var fastSearchLogLevel = fastFilters.FirstOrDefault(f => f.Name == "fast-search-log-level");
    var fastSearchLogAgent = fastFilters.FirstOrDefault(f => f.Name == "fast-search-log-agent");
    var fastSearchTaskHistory = fastFilters.FirstOrDefault(f => f.Name == "fast-search-task-histories");
    var fastSearchLicenseUid = fastFilters.FirstOrDefault(f => f.Name == "fast-search-license-uid");
    var fastSearchQueueItemStatus = fastFilters.FirstOrDefault(f => f.Name == "fast-search-queue-item-status");
    var fastSearchQueueItemErrorType = fastFilters.FirstOrDefault(f => f.Name == "fast-search-queue-item-error-type");
    var fastSearchUserStatus = fastFilters.FirstOrDefault(f => f.Name == "fast-search-user-status");

#line default
#line hidden
#nullable disable
            // The id "fastFilterConditions" is passed by string to the apply handler below, so
            // renaming one means renaming the other. The row div opened here is closed by the last
            // literal of the method.
            WriteLiteral("\r\n<div class=\"row fast-filter-panel-div\">\r\n\r\n    <div id=\"fastFilterConditions\">\r\n\r\n");
#nullable restore
#line 62 "/Views/Shared/FastFilters/_Panel.cshtml"
         // The free-text box appears on every page except the six named list pages and any page
         // whose controller path contains "Details". Those pages get the period select below
         // instead, except TaskQueues/Details, which gets neither. ControllerName must be
         // non-null, since Contains on null throws.
         if (!Model.ControllerName.Contains("Details") && Model.ControllerName != "TaskHistories" && Model.ControllerName != "ProcessHistories" && Model.ControllerName != "ProcessLogs" && Model.ControllerName != "Logs" && Model.ControllerName != "LicenseUtilization" && Model.ControllerName != "Audit")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <input class=\"fast-search-input fast-search-input-first\"");
            BeginWriteAttribute("placeholder", " placeholder=\"", 3968, "\"", 4012, 1);
#nullable restore
#line 64 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 3982, Localizer["FastSearch_Field"], 3982, 30, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("id", " id=\"", 4013, "\"", 4038, 1);
#nullable restore
#line 64 "/Views/Shared/FastFilters/_Panel.cshtml"
// Razor leaves out an attribute whose single value is null. With no "fast-search-field" entry, the
// input therefore renders without an id or value attribute rather than with empty ones.
WriteAttributeValue("", 4018, fastFilter?.Id, 4018, 20, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" name=\"fast-search-field\"");
            BeginWriteAttribute("value", " value=\"", 4064, "\"", 4095, 1);
#nullable restore
#line 64 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 4072, fastFilter?.Value, 4072, 23, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 65 "/Views/Shared/FastFilters/_Panel.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 67 "/Views/Shared/FastFilters/_Panel.cshtml"
         // For the six named pages this test is the exact complement of the text-box test above.
         // The queue clause matches "Queues/Details" only when the path has no "Task" anywhere, so
         // "TaskQueues/Details" is left out even though it contains "Queues/Details".
         if (Model.ControllerName == "TaskHistories" || Model.ControllerName == "ProcessHistories" || Model.ControllerName == "ProcessLogs" || Model.ControllerName == "Logs" || Model.ControllerName == "LicenseUtilization" || Model.ControllerName == "Audit" || (Model.ControllerName.Contains("Queues/Details") && !Model.ControllerName.Contains("Task")))
        {
            Write(Html.Raw(FastFilters.GetPeriodSelect(Model.ControllerName, fastPeriodFilter, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 72 "/Views/Shared/FastFilters/_Panel.cshtml"
         // Audit gets the period select and this action select but no free-text box.
         if (Model.ControllerName == "Audit")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 74 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["AuditLoggableAction"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 75 "/Views/Shared/FastFilters/_Panel.cshtml"
            Write(Html.Raw(FastFilters.GetAuditLoggableActionSelect(Model.ControllerName, fastLoggableAction, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 77 "/Views/Shared/FastFilters/_Panel.cshtml"
         // On the Tasks page, this block and the two after it write the agent, status and group
         // selects in that order.
         if (Model.ControllerName == "Tasks")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 79 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["Agent"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 80 "/Views/Shared/FastFilters/_Panel.cshtml"
            // With an entry present, the awaited helper builds the select from that entry. Without
            // one, GetLoadableSelect gets a null id and the field name "agent-id", which must
            // equal the name looked up at the top. The groups, tasks, processes, log agents,
            // licence UIDs and queue-item tasks blocks follow the same pattern.
            if (fastAgentFilter != null)
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 82 "/Views/Shared/FastFilters/_Panel.cshtml"
                 // Only the helpers that take an existing entry are awaited. GetLoadableSelect and
                 // the fixed-list helpers return their markup directly.
                 Write(Html.Raw(await FastFilters.GetAgentsSelect(Model.ControllerName, fastAgentFilter, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 82 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                             
            }
            else
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 86 "/Views/Shared/FastFilters/_Panel.cshtml"
                 Write(Html.Raw(FastFilters.GetLoadableSelect(Model.ControllerName, fastAgentFilter?.Id, "agent-id", Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 86 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                               
            }
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 89 "/Views/Shared/FastFilters/_Panel.cshtml"
         // Tasks and ProcessHistories share the "fast-search-status" entry and GetStatusSelect.
         // TaskHistories reads its own "fast-search-task-status" entry instead.
         if (Model.ControllerName == "Tasks" || Model.ControllerName == "ProcessHistories")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 91 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["Status"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 92 "/Views/Shared/FastFilters/_Panel.cshtml"
            Write(Html.Raw(FastFilters.GetStatusSelect(Model.ControllerName, fastSearchStatus, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 94 "/Views/Shared/FastFilters/_Panel.cshtml"
         // Matches only task-queue detail pages. The queue-item status block below excludes these
         // through its "Task" check, so each queue detail page gets one of the two filter sets,
         // never both.
         if (Model.ControllerName.Contains("TaskQueues/Details"))
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 96 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["Task"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 97 "/Views/Shared/FastFilters/_Panel.cshtml"
            if (fastSearchQueueItemTask != null)
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 99 "/Views/Shared/FastFilters/_Panel.cshtml"
                 Write(Html.Raw(await FastFilters.GetQueueItemTasksSelect(Model.ControllerName, fastSearchQueueItemTask, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 99 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                     
            }
            else
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 103 "/Views/Shared/FastFilters/_Panel.cshtml"
                 Write(Html.Raw(FastFilters.GetLoadableSelect(Model.ControllerName, fastSearchQueueItemTask?.Id, "fast-search-queue-item-task", Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 103 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                                       
            }
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 106 "/Views/Shared/FastFilters/_Panel.cshtml"
        // Plain queue detail pages get the item status and error type selects. Any path containing
        // "Task" is excluded, which keeps TaskQueues pages out.
        if (Model.ControllerName.Contains("Queues/Details") && !Model.ControllerName.Contains("Task"))
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 108 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["Status"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 109 "/Views/Shared/FastFilters/_Panel.cshtml"
            Write(Html.Raw(FastFilters.GetQueueItemStatusSelect(Model.ControllerName, fastSearchQueueItemStatus, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 110 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["QueueItemErrorType"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 111 "/Views/Shared/FastFilters/_Panel.cshtml"
            Write(Html.Raw(FastFilters.GetQueueItemErrorTypeSelect(Model.ControllerName, fastSearchQueueItemErrorType, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 113 "/Views/Shared/FastFilters/_Panel.cshtml"
         if (Model.ControllerName == "Agents" || Model.ControllerName == "Tasks")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 115 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["Group"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 116 "/Views/Shared/FastFilters/_Panel.cshtml"
            if (fastSearchGroups != null)
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 118 "/Views/Shared/FastFilters/_Panel.cshtml"
                 Write(Html.Raw(await FastFilters.GetGroupsSelect(Model.ControllerName, fastSearchGroups, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 118 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                         
            }
            else
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 122 "/Views/Shared/FastFilters/_Panel.cshtml"
                 Write(Html.Raw(FastFilters.GetLoadableSelect(Model.ControllerName, fastSearchGroups?.Id, "fast-search-groups", Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 122 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                           
            }
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 125 "/Views/Shared/FastFilters/_Panel.cshtml"
         // TaskHistories writes a task select and a task status select, followed by a read-only
         // history id box when one is set.
         if (Model.ControllerName == "TaskHistories")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 127 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["Task"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 128 "/Views/Shared/FastFilters/_Panel.cshtml"
            if (fastSearchTask != null)
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 130 "/Views/Shared/FastFilters/_Panel.cshtml"
                 Write(Html.Raw(await FastFilters.GetTasksSelect(Model.ControllerName, fastSearchTask, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 130 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                     
            }
            else
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 134 "/Views/Shared/FastFilters/_Panel.cshtml"
                 Write(Html.Raw(FastFilters.GetLoadableSelect(Model.ControllerName, fastSearchTask?.Id, "fast-search-tasks", Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 134 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                       
            }
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 135 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["Status"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 136 "/Views/Shared/FastFilters/_Panel.cshtml"
            Write(Html.Raw(FastFilters.GetTaskStatusSelect(Model.ControllerName, fastSearchTaskStatus, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));
#nullable restore
#line 137 "/Views/Shared/FastFilters/_Panel.cshtml"
             // The history id box renders only when a "task-history-ids" entry exists. It is
             // disabled, so it shows the value but cannot be edited, and browsers leave disabled
             // fields out of form submission.
             if (fastSearchTaskHistoryId != null)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <label class=\"fast-search-label\">");
#nullable restore
#line 139 "/Views/Shared/FastFilters/_Panel.cshtml"
                                           Write(Localizer["TaskHistoryId"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                <input class=\"fast-search-input fast-search-input-first\" disabled");
            BeginWriteAttribute("id", " id=\"", 10675, "\"", 10707, 1);
#nullable restore
#line 140 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 10680, fastSearchTaskHistoryId.Id, 10680, 27, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" name=\"task-history-ids\"");
            BeginWriteAttribute("value", " value=\"", 10732, "\"", 10770, 1);
#nullable restore
#line 140 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 10740, fastSearchTaskHistoryId.Value, 10740, 30, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 141 "/Views/Shared/FastFilters/_Panel.cshtml"
            }
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 143 "/Views/Shared/FastFilters/_Panel.cshtml"
         if (Model.ControllerName == "ProcessHistories")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 145 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["Process"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 146 "/Views/Shared/FastFilters/_Panel.cshtml"
            if (fastSearchProcesses != null)
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 148 "/Views/Shared/FastFilters/_Panel.cshtml"
                 Write(Html.Raw(await FastFilters.GetProcessesSelect(Model.ControllerName, fastSearchProcesses, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 148 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                           
            }
            else
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 152 "/Views/Shared/FastFilters/_Panel.cshtml"
                 Write(Html.Raw(FastFilters.GetLoadableSelect(Model.ControllerName, fastSearchProcesses?.Id, "fast-search-processes", Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 152 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                             
            }
            
#line default
#line hidden
#nullable disable
#nullable restore
#line 153 "/Views/Shared/FastFilters/_Panel.cshtml"
             // Same rule as the task history id: the box renders only when the entry exists, and
             // it is disabled and read-only.
             if (fastSearchProcessHistoryId != null)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <label class=\"fast-search-label\">");
#nullable restore
#line 155 "/Views/Shared/FastFilters/_Panel.cshtml"
                                           Write(Localizer["ProcessHistoryId"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                <input class=\"fast-search-input fast-search-input-first\" disabled");
            BeginWriteAttribute("id", " id=\"", 11945, "\"", 11980, 1);
#nullable restore
#line 156 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 11950, fastSearchProcessHistoryId.Id, 11950, 30, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" name=\"fast-search-process-history-id\"");
            BeginWriteAttribute("value", " value=\"", 12019, "\"", 12060, 1);
#nullable restore
#line 156 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 12027, fastSearchProcessHistoryId.Value, 12027, 33, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 157 "/Views/Shared/FastFilters/_Panel.cshtml"
            }
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 159 "/Views/Shared/FastFilters/_Panel.cshtml"
         if (Model.ControllerName == "ScheduleTypes")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 161 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["ScheduleMode"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 162 "/Views/Shared/FastFilters/_Panel.cshtml"
            Write(Html.Raw(FastFilters.GetScheduleModesSelect(Model.ControllerName, fastSearchScheduleMode, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 164 "/Views/Shared/FastFilters/_Panel.cshtml"
         // Logs reads the agent choice from "fast-search-log-agent", not "agent-id", so the Logs
         // and Tasks agent filters are held under separate names.
         if (Model.ControllerName == "Logs")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 166 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["Agent"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 167 "/Views/Shared/FastFilters/_Panel.cshtml"
            if (fastSearchLogAgent != null)
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 169 "/Views/Shared/FastFilters/_Panel.cshtml"
                 Write(Html.Raw(await FastFilters.GetLogAgentsSelect(Model.ControllerName, fastSearchLogAgent, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 169 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                         
            }
            else
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 173 "/Views/Shared/FastFilters/_Panel.cshtml"
                 Write(Html.Raw(FastFilters.GetLoadableSelect(Model.ControllerName, fastSearchLogAgent?.Id, "fast-search-log-agent", Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 173 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                           
            }
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 174 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["LogLevel"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 175 "/Views/Shared/FastFilters/_Panel.cshtml"
            Write(Html.Raw(FastFilters.GetLogLevelSelect(Model.ControllerName, fastSearchLogLevel, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));
            
#line default
#line hidden
#nullable disable
#nullable restore
#line 176 "/Views/Shared/FastFilters/_Panel.cshtml"
             // Shown only when a "fast-search-task-histories" entry exists. It is disabled, so the
             // value is displayed but cannot be changed here.
             if (fastSearchTaskHistory != null)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <label class=\"fast-search-label\">");
#nullable restore
#line 178 "/Views/Shared/FastFilters/_Panel.cshtml"
                                           Write(Localizer["TaskHistory"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                <input class=\"fast-search-input fast-search-input-first\" disabled");
            BeginWriteAttribute("id", " id=\"", 13968, "\"", 13998, 1);
#nullable restore
#line 179 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 13973, fastSearchTaskHistory.Id, 13973, 25, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" name=\"fast-search-task-histories\"");
            BeginWriteAttribute("value", " value=\"", 14033, "\"", 14069, 1);
#nullable restore
#line 179 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 14041, fastSearchTaskHistory.Value, 14041, 28, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 180 "/Views/Shared/FastFilters/_Panel.cshtml"
            }
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 182 "/Views/Shared/FastFilters/_Panel.cshtml"
         if (Model.ControllerName == "LicenseUtilization")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 184 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["RobotLicense"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 185 "/Views/Shared/FastFilters/_Panel.cshtml"
            if (fastSearchLicenseUid != null)
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 187 "/Views/Shared/FastFilters/_Panel.cshtml"
                 Write(Html.Raw(await FastFilters.GetLicenseUidSelect(Model.ControllerName, fastSearchLicenseUid, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 187 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                       
            }
            else
            {
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 191 "/Views/Shared/FastFilters/_Panel.cshtml"
                 Write(Html.Raw(FastFilters.GetLoadableSelect(Model.ControllerName, fastSearchLicenseUid?.Id, "fast-search-license-uid", Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));

#line default
#line hidden
#nullable disable
#nullable restore
#line 191 "/Views/Shared/FastFilters/_Panel.cshtml"
                                                                                                                                                                                                                               
            }
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 194 "/Views/Shared/FastFilters/_Panel.cshtml"
         // The Admin page also keeps the free-text box, because it is not in the exclusion list at
         // the top.
         if (Model.ControllerName == "Admin")
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <label class=\"fast-search-label\">");
#nullable restore
#line 196 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["UserStatus"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n");
#nullable restore
#line 197 "/Views/Shared/FastFilters/_Panel.cshtml"
            // The Admin page must put a List<KeyValuePair<UserStatus, string>> in
            // ViewData["fast-search-user-status"]. A missing entry passes null to the helper, and
            // any other type throws InvalidCastException.
            Write(Html.Raw(FastFilters.GetUserStatusSelect((List<KeyValuePair<UserStatus, string>>)ViewData["fast-search-user-status"], Model.ControllerName, fastSearchUserStatus, Model.SortViewModel.CurrColumn, Model.SortViewModel.SortOrder.ToString())));
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n\r\n    <a");
            // Builds the apply handler as one script call: FilterPanel.UpdateListCookies(filter
            // set label text or null, 'controller', 'filterConditions', 'fastFilterConditions',
            // false, 'sort column', 'sort order', '1'); return false; On the Tasks page the second
            // argument is 'Tasks'. The trailing return false stops the anchor's default action, so
            // only the script runs.
            BeginWriteAttribute("onclick", " onclick=\"", 15565, "\"", 16077, 23);
            WriteAttributeValue("", 15575, "FilterPanel.UpdateListCookies(", 15575, 30, true);
            WriteAttributeValue("\r\n                    ", 15605, "document.getElementById('filterSetLabel')", 15627, 63, true);
            WriteAttributeValue(" ", 15668, "!=", 15669, 3, true);
            WriteAttributeValue(" ", 15671, "null", 15672, 5, true);
            WriteAttributeValue(" ", 15676, "?", 15677, 2, true);
            WriteAttributeValue(" ", 15678, "document.getElementById('filterSetLabel').innerText", 15679, 52, true);
            WriteAttributeValue(" ", 15730, ":", 15731, 2, true);
            WriteAttributeValue(" ", 15732, "null,", 15733, 6, true);
            WriteAttributeValue("\r\n                    ", 15738, "'", 15760, 23, true);
#nullable restore
#line 205 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 15761, Html.Raw(Model.ControllerName), 15761, 31, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 15792, "',", 15792, 2, true);
            WriteAttributeValue("\r\n                    ", 15794, "'filterConditions',", 15816, 41, true);
            WriteAttributeValue("\r\n                    ", 15835, "'fastFilterConditions',", 15857, 45, true);
            WriteAttributeValue("\r\n                    ", 15880, "false,", 15902, 28, true);
            WriteAttributeValue("\r\n                    ", 15908, "'", 15930, 23, true);
#nullable restore
#line 207 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 15931, Model.SortViewModel.CurrColumn, 15931, 31, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 15962, "',", 15962, 2, true);
            WriteAttributeValue("\r\n                    ", 15964, "'", 15986, 23, true);
#nullable restore
#line 208 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 15987, Model.SortViewModel.SortOrder, 15987, 30, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 16017, "',", 16017, 2, true);
            WriteAttributeValue("\r\n                    ", 16019, "'1');", 16041, 27, true);
            WriteAttributeValue("\r\n                ", 16046, "return", 16064, 24, true);
            WriteAttributeValue(" ", 16070, "false;", 16071, 7, true);
            EndWriteAttribute();
            WriteLiteral("\r\n        class=\"fast-filter-apply-button\">\r\n        <img src=\"/Images/Filters/checkbox-marked-outline-white.svg\"");
            BeginWriteAttribute("title", " title=\"", 16191, "\"", 16232, 1);
#nullable restore
#line 210 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 16199, Localizer["AcceptFilter_button"], 16199, 33, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"fast-filter-apply-img\" />\r\n    </a>\r\n\r\n    <a class=\"button del_button filter_field clearFilterSetButton\"");
            BeginWriteAttribute("onclick", " onclick=\"", 16346, "\"", 16421, 3);
            // Clearing passes only the controller name to FilterPanel.DeleteListCookies, so it
            // does not depend on the current sort column or order.
            WriteAttributeValue("", 16356, "FilterPanel.DeleteListCookies(\'", 16356, 31, true);
#nullable restore
#line 213 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 16387, Html.Raw(Model.ControllerName), 16387, 31, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 16418, "\');", 16418, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n        <img src=\"/Images/Filters/window-close.svg\"");
            BeginWriteAttribute("title", " title=\"", 16476, "\"", 16517, 1);
#nullable restore
#line 214 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 16484, Localizer["ClearFilters_button"], 16484, 33, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"clearFilterSetButton-img\" />\r\n    </a>\r\n\r\n");
#nullable restore
#line 217 "/Views/Shared/FastFilters/_Panel.cshtml"
        // Task-queue detail pages show the queue name read-only from ViewData["TaskQueueName"]. If
        // that entry is null, the value attribute is left out.
        if (Model.ControllerName.Contains("TaskQueues/Details"))
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div>\r\n            <label class=\"fast-search-label\">");
#nullable restore
#line 219 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["TaskQueueName"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <input class=\"fast-search-input fast-search-input-first\" disabled");
            BeginWriteAttribute("value", " value=\"", 16812, "\"", 16846, 1);
#nullable restore
#line 220 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 16820, ViewData["TaskQueueName"], 16820, 26, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n        </div>\r\n");
#nullable restore
#line 222 "/Views/Shared/FastFilters/_Panel.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 224 "/Views/Shared/FastFilters/_Panel.cshtml"
        // Same test as the queue-item status block and the queue clause of the period select. Such
        // pages show the queue name read-only from ViewData["QueueName"].
        if (Model.ControllerName.Contains("Queues/Details") && !Model.ControllerName.Contains("Task"))
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div>\r\n            <label class=\"fast-search-label\">");
#nullable restore
#line 226 "/Views/Shared/FastFilters/_Panel.cshtml"
                                       Write(Localizer["QueueName"]);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <input class=\"fast-search-input fast-search-input-first\" disabled");
            BeginWriteAttribute("value", " value=\"", 17153, "\"", 17183, 1);
#nullable restore
#line 227 "/Views/Shared/FastFilters/_Panel.cshtml"
WriteAttributeValue("", 17161, ViewData["QueueName"], 17161, 22, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n        </div>\r\n");
#nullable restore
#line 229 "/Views/Shared/FastFilters/_Panel.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by injection before the page runs. Every select is built by this helper and written
        /// through Html.Raw, so its markup reaches the page unencoded.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Master.HtmlHelpers.FastFilters FastFilters { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Localization.IViewLocalizer Localizer { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Master.ViewModels.IndexViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
