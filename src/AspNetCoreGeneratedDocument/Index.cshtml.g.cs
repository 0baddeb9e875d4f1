#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Mvc.Razor.TagHelpers;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    using Master.Shared;
    using Master.HtmlHelpers;
    using Master.Pages.Layout.PageLayoutComponents;
    using Master.Services.Presentation.WebIntegrations;
    using EVVIVIO.Master.Common.ViewModels;
    using EVVIVIO.Master.Common.ViewModels.Lists;

    [RazorCompiledItemMetadata("Identifier", "/Views/WorkflowHistories/Index.cshtml")]
    internal sealed class Views_WorkflowHistories_Index : RazorPage<IndexViewModel<WorkflowHistoryListItem>>
    {
        private const string TagHelperIdPrefix = "e8fe0199318554b688ba105e4fdc662b3e3a9386e4599d2509a48f2a231c49fc";

        private static readonly TagHelperAttribute ColumnDefinitionsControllerName = new TagHelperAttribute("controllerName", "WorkflowHistoriesController", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute HubConnectionScriptSource = new TagHelperAttribute("src", "~/js/workflows/hubConnection.js", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute TabulatorScriptSource = new TagHelperAttribute("src", new HtmlString("~/lib/tabulator/js/tabulator.min.js"), HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute TableDefinitionsScriptSource = new TagHelperAttribute("src", "~/js/tabulator/definitions/tableDefinitions.js", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute LayoutHelpersScriptSource = new TagHelperAttribute("src", "~/js/tabulator/helpers/layoutHelpers.js", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute HistoriesDefinitionsScriptSource = new TagHelperAttribute("src", "~/js/workflows/workflowHistoriesListDefinitions.js", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute LogsDefinitionsScriptSource = new TagHelperAttribute("src", "~/js/workflows/workflowLogsListDefinitions.js", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute StatusUpdaterScriptSource = new TagHelperAttribute("src", "~/js/workflows/statusUpdater.js", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute StylesheetRel = new TagHelperAttribute("rel", new HtmlString("stylesheet"), HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute TabulatorStylesheetHref = new TagHelperAttribute("href", "~/css/tabulator.over.css", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute ModuleScriptType = new TagHelperAttribute("type", "module", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute PaginationPanelScriptSource = new TagHelperAttribute("src", "~/js/tabulatorTyped/pagination/paginationPanel.js", HtmlAttributeValueStyle.DoubleQuotes);

        private readonly TagHelperRunner tagHelperRunner = new TagHelperRunner();
        private TagHelperScopeManager tagHelperScopeManager;
        private TagHelperExecutionContext tagHelperExecutionContext;

        [RazorInject]
        public IHtmlLocalizer<SharedResource> SharedLocalizer { get; private set; }

        [RazorInject]
        public IViewLocalizer Localizer { get; private set; }

        [RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        [RazorInject]
        public IUrlHelper Url { get; private set; }

        [RazorInject]
        public IViewComponentHelper Component { get; private set; }

        [RazorInject]
        public IJsonHelper Json { get; private set; }

        [RazorInject]
        public IHtmlHelper<IndexViewModel<WorkflowHistoryListItem>> Html { get; private set; }

        private TagHelperScopeManager ScopeManager =>
            tagHelperScopeManager ??= new TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);

        public override async Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
            ViewData["Title"] = Localizer["Title"].Value;
            WriteLiteral("\r\n");

            await RenderTagAsync("columnDefinitions", TagMode.StartTagAndEndTag, TagHelperIdPrefix + "10963", context =>
            {
                var columnDefinitions = CreateTagHelper<ColumnDefinitionsTagHelper>();
                context.Add(columnDefinitions);
                columnDefinitions.ListNames = new[] { "workflowHistories", "workflowLogs" };
                context.AddTagHelperAttribute("listNames", columnDefinitions.ListNames, HtmlAttributeValueStyle.SingleQuotes);
                columnDefinitions.ControllerName = (string)ColumnDefinitionsControllerName.Value;
                context.AddTagHelperAttribute(ColumnDefinitionsControllerName);
            });
            WriteLiteral("\r\n\r\n");

            await RenderVersionedScriptAsync(TagHelperIdPrefix + "12771", null, HubConnectionScriptSource);
            WriteLiteral("\r\n");

            await RenderTagAsync("script", TagMode.StartTagAndEndTag, TagHelperIdPrefix + "14924", context =>
            {
                context.Add(CreateTagHelper<UrlResolutionTagHelper>());
                context.Add(CreateTagHelper<AutoFileVersionTagHelper>());
                context.AddHtmlAttribute(TabulatorScriptSource);
            });
            WriteLiteral("\r\n");

            await RenderVersionedScriptAsync(TagHelperIdPrefix + "16214", null, TableDefinitionsScriptSource);
            WriteLiteral("\r\n");
            await RenderVersionedScriptAsync(TagHelperIdPrefix + "18367", null, LayoutHelpersScriptSource);
            WriteLiteral("\r\n");
            await RenderVersionedScriptAsync(TagHelperIdPrefix + "20520", null, HistoriesDefinitionsScriptSource);
            WriteLiteral("\r\n");
            await RenderVersionedScriptAsync(TagHelperIdPrefix + "22673", null, LogsDefinitionsScriptSource);
            WriteLiteral("\r\n");
            await RenderVersionedScriptAsync(TagHelperIdPrefix + "24826", null, StatusUpdaterScriptSource);
            WriteLiteral("\r\n\r\n");

            await RenderTagAsync("link", TagMode.StartTagOnly, TagHelperIdPrefix + "26983", context =>
            {
                context.Add(CreateTagHelper<UrlResolutionTagHelper>());
                var link = CreateTagHelper<LinkTagHelper>();
                context.Add(link);
                context.Add(CreateTagHelper<AutoFileVersionTagHelper>());
                context.AddHtmlAttribute(StylesheetRel);
                link.Href = (string)TabulatorStylesheetHref.Value;
                context.AddTagHelperAttribute(TabulatorStylesheetHref);
                link.AppendVersion = true;
                context.AddTagHelperAttribute("asp-append-version", link.AppendVersion, HtmlAttributeValueStyle.DoubleQuotes);
            });
            WriteLiteral("\r\n");

            await RenderVersionedScriptAsync(TagHelperIdPrefix + "29201", ModuleScriptType, PaginationPanelScriptSource);
            WriteLiteral("\r\n\r\n");

            await RenderTagAsync("component", TagMode.SelfClosing, TagHelperIdPrefix + "31563", context =>
            {
                var component = CreateTagHelper<ComponentTagHelper>();
                context.Add(component);
                component.ComponentType = typeof(ListPageHeaderComponent);
                context.AddTagHelperAttribute("type", component.ComponentType, HtmlAttributeValueStyle.DoubleQuotes);
                component.RenderMode = RenderMode.Static;
                context.AddTagHelperAttribute("render-mode", component.RenderMode, HtmlAttributeValueStyle.DoubleQuotes);
                if (component.Parameters == null)
                {
                    throw new InvalidOperationException(InvalidTagHelperIndexerAssignment("param-Title", "Microsoft.AspNetCore.Mvc.TagHelpers.ComponentTagHelper", "Parameters"));
                }
                component.Parameters["Title"] = Localizer["Title"].Value;
                context.AddTagHelperAttribute("param-Title", component.Parameters["Title"], HtmlAttributeValueStyle.DoubleQuotes);
                component.Parameters["ShowExportToCSV"] = true;
                context.AddTagHelperAttribute("param-ShowExportToCSV", component.Parameters["ShowExportToCSV"], HtmlAttributeValueStyle.DoubleQuotes);
                component.Parameters["ControllerName"] = Model.ControllerName;
                context.AddTagHelperAttribute("param-ControllerName", component.Parameters["ControllerName"], HtmlAttributeValueStyle.DoubleQuotes);
            });

            WriteLiteral("\r\n\r\n<script>\r\n" +
                "    //Инъекция локализации описаний действий в JS\r\n" +
                "    let translations = {\r\n" +
                "        deleteLink: '");
            Write(Html.Raw(Localizer["Delete_link"].Value));
            WriteLiteral("',\r\n        logsLink: '");
            Write(Html.Raw(Localizer["Logs_link"].Value));
            WriteLiteral("',\r\n        total: '");
            Write(Html.Raw(SharedLocalizer["Pagination_Total"].Value));
            WriteLiteral("',\r\n        pageSize: '");
            Write(Html.Raw(SharedLocalizer["Pagination_PageSizeShown"].Value));
            WriteLiteral("',\r\n        goTo: '");
            Write(Html.Raw(SharedLocalizer["Pagination_PageGoTo"].Value));
            WriteLiteral("'\r\n" +
                "    };\r\n" +
                "\r\n" +
                "    function refreshList(filterSet) {\r\n" +
                "        if (window.tabulator) {\r\n" +
                "            window.tabulator.filterSet = filterSet;\r\n" +
                "            if (window.tabulator.dataLoader.table.getPage() == 1) {\r\n" +
                "                window.tabulator.replaceData();\r\n" +
                "            }\r\n" +
                "            else {\r\n" +
                "                window.tabulator.dataLoader.load();\r\n" +
                "            }\r\n" +
                "        }\r\n" +
                "    }\r\n" +
                "\r\n" +
                "\r\n" +
                "    $(window).on('load', function () {\r\n" +
                "        const listName = '");
            Write(Html.Raw(Model.ControllerName));
            WriteLiteral("';\r\n" +
                "\r\n" +
                "\t\tlet stateService = new FilterStateService(\"workflowHistories\");\r\n" +
                "        const storedFilterState = stateService.getFilterState();\r\n" +
                "\r\n" +
                "\t\tlet tableSettingsPanel = new TableSettingsPanel(listName, tabulatorColumnDefinitions[\"workflowHistories\"]);\r\n" +
                "        let filterPanel = new FilterPanel(listName, filterLocales ?? {});\r\n" +
                "\r\n" +
                "        filterPanel.build(storedFilterState?.filters)\r\n" +
                "            .then(nothing => {\r\n" +
                "                tableSettingsPanel.build()\r\n" +
                "                    .then(() => {\r\n" +
                "                        //Конфигурация и инициализация tabulator\r\n" +
                "                        const layoutConstructor = new TableLayoutConstructor();\r\n" +
                "                        layoutConstructor.availableDefinitions.push(new WorkflowHistoriesListDefinitions());\r\n" +
                "\r\n" +
                "                        let currentQuery = new URLSearchParams(window.location.search);\r\n" +
                "\t\t\t\t\t\tconst workflowSchemaId = currentQuery.get(\"workflowSchemaId\");\r\n" +
                "\r\n" +
                "\t\t\t\t\t\tlet predefinedQuery = workflowSchemaId\r\n" +
                "\t\t\t\t\t\t\t? `?workflowSchemaId=${workflowSchemaId}`\r\n" +
                "\t\t\t\t\t\t\t: '';\r\n" +
                "\r\n" +
                "                        const paginationConfig = PaginationPanel.readFromUrl();\r\n" +
                "\t\t\t\t\t\twindow.tabulator = layoutConstructor.create(\"workflowHistories\", predefinedQuery, null, false, paginationConfig, tableSettingsPanel.currentSorters);\r\n" +
                "                        document.addEventListener(TableSettingsPanel.events.columnShown, (e) => {\r\n" +
                "                            window.tabulator.showColumn(e.detail);\r\n" +
                "                        }, false);\r\n" +
                "\r\n" +
                "                        document.addEventListener(TableSettingsPanel.events.columnHidden, (e) => {\r\n" +
                "                            window.tabulator.hideColumn(e.detail);\r\n" +
                "                        }, false);\r\n" +
                "\r\n" +
                "                        document.addEventListener(TableSettingsPanel.events.settingsChanged, (e) => {\r\n" +
                "                            location.reload();\r\n" +
                "                        }, false);\r\n" +
                "\r\n" +
                "                        window.tabulator.on(\"tableBuilt\", function () {\r\n" +
                "                            tableSettingsPanel.loaded();\r\n" +
                "                        });\r\n" +
                "\r\n" +
                "\t\t\t\t\t\twindow.tabulator.on(\"renderComplete\", function () {\r\n" +
                "\t\t\t\t\t\t\ttableSettingsPanel.updateHiddenColumns();\r\n" +
                "\t\t\t\t\t\t\twindow.tabulator.redraw();\r\n" +
                "\t\t\t\t\t\t});\r\n" +
                "\r\n" +
                "\t\t\t\t\t\twindow.addEventListener('resize', function () {\r\n" +
                "\t\t\t\t\t\t\ttableSettingsPanel.updateHiddenColumns();\r\n" +
                "\t\t\t\t\t\t\twindow.tabulator.redraw();\r\n" +
                "\t\t\t\t\t\t});\r\n" +
                "                       \r\n" +
                "                        const sorters = tableSettingsPanel.currentSorters;\r\n" +
                "                        if (sorters) {\r\n" +
                "                            window.tabulator.sorters = sorters;\r\n" +
                "                        }\r\n" +
                "\r\n" +
                "                        if (storedFilterState) {\r\n" +
                "                            window.tabulator.filterSet = storedFilterState.filters;\r\n" +
                "                        }\r\n" +
                "\r\n" +
                "                        document.addEventListener(FilterPanel.events.filterChanged, (e) => {\r\n" +
                "                            refreshList(e.detail);\r\n" +
                "                            stateService.saveListState(e.detail, sorters);\r\n" +
                "                        }, false);\r\n" +
                "                    });\r\n" +
                "            });\r\n" +
                "    });\r\n" +
                "\r\n" +
                "    document.addEventListener('DOMContentLoaded', function () {\r\n" +
                "        let dataEventsHubHandler = new DataEventsHubHandler();\r\n" +
                "\r\n" +
                "        dataEventsHubHandler\r\n" +
                "            .onProcessHistoryUpdate((historyId, status, statusTime) => {\r\n" +
                "                WorkflowStatusUpdater.updateProcessHistoryStatus(historyId, status, statusTime);\r\n" +
                "            })\r\n" +
                "            .start();\r\n" +
                "    });\r\n" +
                "</script>\r\n" +
                "\r\n" +
                "<div class=\"container-lg\">\r\n" +
                "    <div class=\"row\">\r\n" +
                "        <div class=\"col\">\r\n" +
                "            ");
            Write(await Html.PartialAsync("_TableFilterPanel", Model));
            WriteLiteral("\r\n" +
                "        </div>\r\n" +
                "    </div>\r\n" +
                "    <div class=\"row\">\r\n" +
                "        <div class=\"col\">\r\n" +
                "            <div id=\"workflowHistories-table\">\r\n" +
                "            </div>\r\n" +
                "        </div>\r\n" +
                "    </div>\r\n" +
                "\r\n" +
                "</div>\r\n" +
                "\r\n");
        }

        private Task RenderVersionedScriptAsync(string uniqueId, TagHelperAttribute type, TagHelperAttribute source)
        {
            return RenderTagAsync("script", TagMode.StartTagAndEndTag, uniqueId, context =>
            {
                context.Add(CreateTagHelper<UrlResolutionTagHelper>());
                var script = CreateTagHelper<ScriptTagHelper>();
                context.Add(script);
                context.Add(CreateTagHelper<AutoFileVersionTagHelper>());
                if (type != null)
                {
                    script.Type = (string)type.Value;
                    context.AddTagHelperAttribute(type);
                }
                script.Src = (string)source.Value;
                context.AddTagHelperAttribute(source);
                script.AppendVersion = true;
                context.AddTagHelperAttribute("asp-append-version", script.AppendVersion, HtmlAttributeValueStyle.DoubleQuotes);
            });
        }

        private async Task RenderTagAsync(string tagName, TagMode tagMode, string uniqueId, Action<TagHelperExecutionContext> configure)
        {
            tagHelperExecutionContext = ScopeManager.Begin(tagName, tagMode, uniqueId, () => Task.CompletedTask);
            configure(tagHelperExecutionContext);
            await tagHelperRunner.RunAsync(tagHelperExecutionContext);
            if (!tagHelperExecutionContext.Output.IsContentModified)
            {
                await tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(tagHelperExecutionContext.Output);
            tagHelperExecutionContext = ScopeManager.End();
        }
    }
}
#pragma warning restore 1591
