/*
 * Renders the work-definitions table section: it reads the maintenance mode, emits a
 * column-definitions tag and a series of script tags, and writes an inline script that injects
 * localized strings and builds the client-side table. Each tag is built by WriteScriptAsync or by
 * ExecuteAsync directly, then WriteTagHelperOutputAsync runs the helpers, writes the result and
 * closes the scope. These methods share _tagHelperExecutionContext and the lazily created
 * ScopeManager, so every Begin must be followed by exactly one End before the next tag opens. In
 * the browser, the filter panel is built first, then the settings panel, and only then the table;
 * hub events keep statuses current. The markup ends with the filter-panel partial and the table
 * container.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Identity;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Razor.TagHelpers;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Microsoft.AspNetCore.Razor.TagHelpers;
#nullable restore
#line 2 "Master\Views\WorkDefinitions\_Table.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "Master\Views\WorkDefinitions\_Table.cshtml"
using EVVIVIO.Master.Common;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "Master\Views\WorkDefinitions\_Table.cshtml"
using EVVIVIO.Master.Common.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "Master\Views\WorkDefinitions\_Table.cshtml"
using EVVIVIO.Master.Common.ViewModels;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "Master\Views\WorkDefinitions\_Table.cshtml"
using Microsoft.FeatureManagement.Mvc;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "Master\Views\WorkDefinitions\_Table.cshtml"
using Master;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "Master\Views\WorkDefinitions\_Table.cshtml"
using EVVIVIO.Master.Common.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "Master\Views\WorkDefinitions\_Table.cshtml"
using EVVIVIO.Master.Common.Models.Enums;

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "Master\Views\WorkDefinitions\_Table.cshtml"
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// SHA-256 checksums for the view and its imports file, plus the identifier path, let the Razor
    /// hosting runtime match this class to the view at that path.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"093f6409926a767247888a67d9a35ce256c4a3164a32cd5dd363c8e1461c2cd3", @"/Views/WorkDefinitions/_Table.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"7a5b343b4cd338289665738ec54acd44758620ee6d8efd3ef026b3f15b0d5558", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/WorkDefinitions/_Table.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_WorkDefinitions__Table : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<EVVIVIO.Master.Common.ViewModels.IndexViewModel<EVVIVIO.Master.Common.ViewModels.IndexViewModel>>
    {
        /// <summary>
        /// The value is a plain string, so the (string) cast in ExecuteAsync that assigns
        /// ControllerName succeeds.
        /// </summary>
        private static readonly TagHelperAttribute ControllerNameAttribute = new TagHelperAttribute("controllerName", "WorkDefinitionsController", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Unlike its neighbours, this value is an HtmlString, so it may only go through the
        /// appendVersion false path of WriteScriptAsync, where it is added as an HTML attribute;
        /// the (string) cast in the other path would throw InvalidCastException on it.
        /// </summary>
        private static readonly TagHelperAttribute TabulatorScriptSrc = new TagHelperAttribute("src", new HtmlString("~/lib/tabulator/js/tabulator.min.js"), HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute ListDefinitionsScriptSrc = new TagHelperAttribute("src", "~/js/workDefinitions/workDefinitionsListDefinitions.js", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute TableDefinitionsScriptSrc = new TagHelperAttribute("src", "~/js/tabulator/definitions/tableDefinitions.js", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute LayoutHelpersScriptSrc = new TagHelperAttribute("src", "~/js/tabulator/helpers/layoutHelpers.js", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Used only for the pagination panel script; its string value is cast and copied onto
        /// ScriptTagHelper.Type.
        /// </summary>
        private static readonly TagHelperAttribute ModuleScriptType = new TagHelperAttribute("type", "module", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute PaginationPanelScriptSrc = new TagHelperAttribute("src", "~/js/tabulatorTyped/pagination/paginationPanel.js", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute StatusUpdaterScriptSrc = new TagHelperAttribute("src", "~/js/works/statusUpdater.js", HtmlAttributeValueStyle.DoubleQuotes);

        /// <summary>
        /// One runner serves every tag on the page, because each tag gets its own execution
        /// context.
        /// </summary>
        private readonly TagHelperRunner _tagHelperRunner = new TagHelperRunner();
        /// <summary>
        /// Points at the tag currently being built; ScopeManager.Begin replaces it and
        /// ScopeManager.End restores the enclosing one.
        /// </summary>
        private TagHelperExecutionContext _tagHelperExecutionContext;
        private TagHelperScopeManager _scopeManager;
        /// <summary>
        /// These helper fields hold only the most recent instances; each new tag overwrites them.
        /// </summary>
        private global::Master.Services.Presentation.WebIntegrations.ColumnDefinitionsTagHelper _columnDefinitionsTagHelper;
        private UrlResolutionTagHelper _urlResolutionTagHelper;
        private global::Master.HtmlHelpers.AutoFileVersionTagHelper _autoFileVersionTagHelper;
        private ScriptTagHelper _scriptTagHelper;

        /// <summary>
        /// Created on first use and bound to the page's writing-scope methods, so tag bodies are
        /// captured into separate buffers instead of the page output.
        /// </summary>
        private TagHelperScopeManager ScopeManager
        {
            get
            {
                if (_scopeManager == null)
                {
                    _scopeManager = new TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return _scopeManager;
            }
        }

        #pragma warning disable 1998
        /// <summary>
        /// Writes the page top to bottom, awaiting each tag before the next literal so the output
        /// order matches the markup.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            WriteLiteral("\r\n");
#nullable restore
#line 36 "Master\Views\WorkDefinitions\_Table.cshtml"
  
    // Awaited before any tag output; the result is read only later, when the inline script flag is
    // written.
    EVVIVIO.Master.Common.Models.Enums.MaintenanceMode mode = await SettingsService.GetMaintenanceModeAsync();

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            // The body delegate returns a completed task, so the tag has no child content and only
            // the helper's own output is written.
            _tagHelperExecutionContext = ScopeManager.Begin("columnDefinitions", TagMode.StartTagAndEndTag, "093f6409926a767247888a67d9a35ce256c4a3164a32cd5dd363c8e1461c2cd39368", () => Task.CompletedTask);
            _columnDefinitionsTagHelper = CreateTagHelper<global::Master.Services.Presentation.WebIntegrations.ColumnDefinitionsTagHelper>();
            _tagHelperExecutionContext.Add(_columnDefinitionsTagHelper);
            // A single list name, the same workDefinitions key that the inline script uses to
            // index tabulatorColumnDefinitions and to create the table.
            _columnDefinitionsTagHelper.ListNames = new string[] { "workDefinitions" };
            _tagHelperExecutionContext.AddTagHelperAttribute("listNames", _columnDefinitionsTagHelper.ListNames, HtmlAttributeValueStyle.SingleQuotes);
            _columnDefinitionsTagHelper.ControllerName = (string)ControllerNameAttribute.Value;
            _tagHelperExecutionContext.AddTagHelperAttribute(ControllerNameAttribute);
            await WriteTagHelperOutputAsync();
            WriteLiteral("\r\n\r\n");
            // With appendVersion false no ScriptTagHelper is attached, so no version query is
            // added to this src by that helper.
            await WriteScriptAsync("093f6409926a767247888a67d9a35ce256c4a3164a32cd5dd363c8e1461c2cd311156", TabulatorScriptSrc, null, false);
            WriteLiteral("\r\n");
            await WriteScriptAsync("093f6409926a767247888a67d9a35ce256c4a3164a32cd5dd363c8e1461c2cd312446", ListDefinitionsScriptSrc);
            WriteLiteral("\r\n");
            await WriteScriptAsync("093f6409926a767247888a67d9a35ce256c4a3164a32cd5dd363c8e1461c2cd314598", TableDefinitionsScriptSrc);
            WriteLiteral("\r\n");
            await WriteScriptAsync("093f6409926a767247888a67d9a35ce256c4a3164a32cd5dd363c8e1461c2cd316750", LayoutHelpersScriptSrc);
            WriteLiteral("\r\n");
            // The only call that passes a type; the module type is copied onto ScriptTagHelper
            // alongside src.
            await WriteScriptAsync("093f6409926a767247888a67d9a35ce256c4a3164a32cd5dd363c8e1461c2cd318902", PaginationPanelScriptSrc, ModuleScriptType);
            WriteLiteral("\r\n");
            await WriteScriptAsync("093f6409926a767247888a67d9a35ce256c4a3164a32cd5dd363c8e1461c2cd321255", StatusUpdaterScriptSrc);
            WriteLiteral("\r\n\r\n<script>\r\n    let isMaintenanceModeActivated = \'");
#nullable restore
#line 45 "Master\Views\WorkDefinitions\_Table.cshtml"
                                // A bool is written as True or False, so the script's comparison
                                // with 'True' turns it into a JS boolean: an activated mode gives
                                // 'True' === 'True', which is true.
                                Write(mode.IsMaintenanceModeActivated());

#line default
#line hidden
#nullable disable
            // Each translations entry is filled by a Write between two literal fragments, so each
            // literal must open and close the single quotes around its value.
            WriteLiteral("\' === \'True\';\r\n\r\n    //Инъекция локализации описаний действий в JS\r\n    let translations = {\r\n        agentGroupsCount: \'");
#nullable restore
#line 48 "Master\Views\WorkDefinitions\_Table.cshtml"
                     // Html.Raw writes the localized value without HTML encoding, so characters in
                     // the resource text reach the script exactly as stored.
                     Write(Html.Raw(SharedLocalizer["WorkDefinition_AgentGroupsCount"].Value));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n        errorLoadingAgents: \'");
#nullable restore
#line 49 "Master\Views\WorkDefinitions\_Table.cshtml"
                        Write(Html.Raw(SharedLocalizer["WorkDefinition_ErrorLoadingAgents"].Value));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n\t\tactualVersion: \'");
#nullable restore
#line 50 "Master\Views\WorkDefinitions\_Table.cshtml"
                   Write(Html.Raw(SharedLocalizer["ActualVersion_text"].Value));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n        taskStop: \'");
#nullable restore
#line 51 "Master\Views\WorkDefinitions\_Table.cshtml"
              Write(Html.Raw(SharedLocalizer["Stop_Link"].Value));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n\t\ttaskSoftStopInProcess: \'");
#nullable restore
#line 52 "Master\Views\WorkDefinitions\_Table.cshtml"
                           Write(Html.Raw(SharedLocalizer["Task_Stop"].Value));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n        taskSoftStop: \'");
#nullable restore
#line 53 "Master\Views\WorkDefinitions\_Table.cshtml"
                  Write(Html.Raw(SharedLocalizer["SoftStop_Link"].Value));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n        taskStart: \'");
#nullable restore
#line 54 "Master\Views\WorkDefinitions\_Table.cshtml"
               // Localizer is the view-scoped IViewLocalizer, so these three keys come from this
               // view's own resources rather than from SharedResource.
               Write(Html.Raw(Localizer["Task_Start"].Value));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n        editLink: \'");
#nullable restore
#line 55 "Master\Views\WorkDefinitions\_Table.cshtml"
              Write(Html.Raw(Localizer["Edit_link"].Value));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n        deleteLink: \'");
#nullable restore
#line 56 "Master\Views\WorkDefinitions\_Table.cshtml"
                Write(Html.Raw(Localizer["Delete_link"].Value));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n\t\tdeleteWarning: \'");
#nullable restore
#line 57 "Master\Views\WorkDefinitions\_Table.cshtml"
                  Write(Html.Raw(SharedLocalizer["Delete_warning"].Value));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n\t\tmore: \'");
#nullable restore
#line 58 "Master\Views\WorkDefinitions\_Table.cshtml"
          Write(Html.Raw(SharedLocalizer["More"].Value));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n\t\tnoRightsStartTask: \'");
#nullable restore
#line 59 "Master\Views\WorkDefinitions\_Table.cshtml"
                       Write(Html.Raw(SharedLocalizer["NoRightsStartTask"].Value.ToString()));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n        total: \'");
#nullable restore
#line 60 "Master\Views\WorkDefinitions\_Table.cshtml"
           Write(Html.Raw(SharedLocalizer["Pagination_Total"].Value.ToString()));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n        pageSize: \'");
#nullable restore
#line 61 "Master\Views\WorkDefinitions\_Table.cshtml"
             Write(Html.Raw(SharedLocalizer["Pagination_PageSizeShown"].Value.ToString()));

#line default
#line hidden
#nullable disable
            WriteLiteral("\',\r\n        goTo: \'");
#nullable restore
#line 62 "Master\Views\WorkDefinitions\_Table.cshtml"
          Write(Html.Raw(SharedLocalizer["Pagination_PageGoTo"].Value.ToString()));

#line default
#line hidden
#nullable disable
            // refreshList only acts once window.tabulator exists; it stores the new filter set and
            // jumps back to page 1, so results are never shown from a later page of the old
            // filter.
            WriteLiteral("\'\r\n    };\r\n\r\n    function refreshList(filterSet) {\r\n        if (window.tabulator) {\r\n            " +
"window.tabulator.filterSet = filterSet;\r\n            window.tabulator.setPage(1)" +
";\r\n        }\r\n    }\r\n\r\n    $(window).on(\'load\', function () {\r\n        const listName =" +
" \'");
#nullable restore
#line 75 "Master\Views\WorkDefinitions\_Table.cshtml"
          // Model.ControllerName becomes listName, the key under which FilterStateService,
          // TableSettingsPanel and FilterPanel keep their per-list state.
          Write(Html.Raw(Model.ControllerName));

#line default
#line hidden
#nullable disable
            // The table is created only after both panels finish building, because it needs the
            // stored filters and the settings panel's sorters and extended settings; with no
            // showDefaultQueueOnly setting the query becomes ?showDefault=false.
            WriteLiteral(@"';
        let stateService = new FilterStateService(listName);
        const storedFilterState = stateService.getFilterState();

        let tableSettingsPanel = new TableSettingsPanel(listName, tabulatorColumnDefinitions[""workDefinitions""]);

        let filterPanel = new FilterPanel(listName, filterLocales ?? {});

        filterPanel.build(storedFilterState?.filters)
            .then(nothing => {
                tableSettingsPanel.build()
                    .then(() => {

                        //Конфигурация и инициализация tabulator
                        const layoutConstructor = new TableLayoutConstructor();
                        layoutConstructor.availableDefinitions.push(new WorkDefinitionListDefinitions());

                        const showDefault = tableSettingsPanel.getExtendedSetting('showDefaultQueueOnly') ?? false;
                        let predefinedQuery = `?showDefault=${showDefault}`;
                        const paginationConfig = PaginationPanel.readFromUrl(");
            // Stored filters are applied to the new table, and each later filter change both
            // refreshes the list and saves the state together with the sorters read at creation
            // time.
            WriteLiteral(@");
                        window.tabulator = layoutConstructor.create(""workDefinitions"", predefinedQuery, null, false, paginationConfig, tableSettingsPanel.currentSorters);

                        const sorters = tableSettingsPanel.currentSorters;
                        if (sorters) {
                            window.tabulator.sorters = sorters;
                        }

                        if (storedFilterState) {
                            window.tabulator.filterSet = storedFilterState.filters;
                        }

                        document.addEventListener(FilterPanel.events.filterChanged, (e) => {
                            refreshList(e.detail);
                            stateService.saveListState(e.detail, sorters);
                        }, false);

                        document.addEventListener(TableSettingsPanel.events.columnShown, (e) => {
                            window.tabulator.showColumn(e.detail);
   ");
            // A settings change reloads the whole page, while render completion and window resizes
            // recompute hidden columns and redraw in place.
            WriteLiteral(@"                     }, false);

                        document.addEventListener(TableSettingsPanel.events.columnHidden, (e) => {
                            window.tabulator.hideColumn(e.detail);
                        }, false);

                        document.addEventListener(TableSettingsPanel.events.settingsChanged, (e) => {
                            location.reload();
                        }, false);

                        window.tabulator.on(""tableBuilt"", function () {
                            tableSettingsPanel.loaded();
                        });

						window.tabulator.on(""renderComplete"", function () {
							tableSettingsPanel.updateHiddenColumns();
							window.tabulator.redraw();
						});

						window.addEventListener('resize', function () {
							tableSettingsPanel.updateHiddenColumns();
							window.tabulator.redraw();
						});
                    });
            });
    });

    document.addEventListener('DOMContentLoaded', function () {

        let dataEventsHubHandler = new DataEv");
            // The four handlers are chained before start(), so they are all registered before the
            // hub connection begins; the agent status handler forwards only the agent id and
            // connection flag.
            WriteLiteral(@"entsHubHandler();

        dataEventsHubHandler
			.onWorkDefinitionStatusUpdate((workItemId, workDefinitionId, status, statusTime, workSuccess) => {
				WorkStatusUpdater.updateWorkDefinitionStatus(workItemId, workDefinitionId, status, statusTime, workSuccess);
            })
            .onWorkQueuesStatusUpdate((workDefinitionId, newCount, processingCount) => {
                WorkStatusUpdater.updateWorkQueueStatus(workDefinitionId, newCount, processingCount);
            })
            .onAgentStatusUpdate((agentId, agentName, agentIsConnected, clientVersion, diagnosticMinAgentVersion) => {
                UpdateWorkDefinitionAgentStatus(agentId, agentIsConnected);
            })
            .onAgentActionUpdate((agentId, agentAction) => {
                UpdateWorkDefinitionAgentAction(agentId, agentAction);
            })
            .start();
    });
</script>

<div class=""container-lg"">
    <div class=""row"">
        <div class=""col"">
            ");
#nullable restore
#line 139 "Master\Views\WorkDefinitions\_Table.cshtml"
       // The filter panel partial receives the same model as this view.
       Write(await Html.PartialAsync("_TableFilterPanel", Model));

#line default
#line hidden
#nullable disable
            // Empty placeholder; nothing is rendered into it on the server, and its id carries the
            // same workDefinitions name the script uses.
            WriteLiteral(@"
        </div>
    </div>
    <div class=""row"">
        <div class=""col"">
            <div id=""workDefinitions-table"">
            </div>
        </div>
    </div>

</div>
");
        }
        #pragma warning restore 1998

        /// <summary>
        /// Opens a script tag scope, attaches URL resolution and auto file version helpers in every
        /// case and ScriptTagHelper only when appendVersion is true, sets the attributes, then
        /// hands off to WriteTagHelperOutputAsync, which closes the scope.
        /// </summary>
        private async Task WriteScriptAsync(string uniqueId, TagHelperAttribute srcAttribute, TagHelperAttribute typeAttribute = null, bool appendVersion = true)
        {
            _tagHelperExecutionContext = ScopeManager.Begin("script", TagMode.StartTagAndEndTag, uniqueId, () => Task.CompletedTask);
            _urlResolutionTagHelper = CreateTagHelper<UrlResolutionTagHelper>();
            _tagHelperExecutionContext.Add(_urlResolutionTagHelper);
            // When appendVersion is false, _scriptTagHelper keeps whatever instance an earlier
            // call left, but it is not added to this context.
            if (appendVersion)
            {
                _scriptTagHelper = CreateTagHelper<ScriptTagHelper>();
                _tagHelperExecutionContext.Add(_scriptTagHelper);
            }
            _autoFileVersionTagHelper = CreateTagHelper<global::Master.HtmlHelpers.AutoFileVersionTagHelper>();
            _tagHelperExecutionContext.Add(_autoFileVersionTagHelper);
            // Here src is only an HTML attribute, not bound to any helper property, so its value
            // needs no cast.
            if (!appendVersion)
            {
                _tagHelperExecutionContext.AddHtmlAttribute(srcAttribute);
            }
            else
            {
                // A null typeAttribute leaves Type unset and adds no type attribute.
                if (typeAttribute != null)
                {
                    _scriptTagHelper.Type = (string)typeAttribute.Value;
                    _tagHelperExecutionContext.AddTagHelperAttribute(typeAttribute);
                }
                // The cast requires a string value; an HtmlString here would throw.
                _scriptTagHelper.Src = (string)srcAttribute.Value;
                _tagHelperExecutionContext.AddTagHelperAttribute(srcAttribute);
                // Registering asp-append-version as well keeps the context's attribute list
                // consistent with the property just set on the helper.
                _scriptTagHelper.AppendVersion = true;
                _tagHelperExecutionContext.AddTagHelperAttribute("asp-append-version", _scriptTagHelper.AppendVersion, HtmlAttributeValueStyle.DoubleQuotes);
            }
            await WriteTagHelperOutputAsync();
        }

        /// <summary>
        /// Runs every helper in the current context, fills default content when none was changed,
        /// writes the tag, then ends the scope; it must run once for each Begin.
        /// </summary>
        private async Task WriteTagHelperOutputAsync()
        {
            await _tagHelperRunner.RunAsync(_tagHelperExecutionContext);
            if (!_tagHelperExecutionContext.Output.IsContentModified)
            {
                // Content is filled from the body delegate only when no helper has already
                // replaced it; here the bodies are empty.
                await _tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(_tagHelperExecutionContext.Output);
            // End returns the enclosing context, which at the top level of this page has no outer
            // tag.
            _tagHelperExecutionContext = ScopeManager.End();
        }

        /// <summary>
        /// The view activator fills these properties from dependency injection before ExecuteAsync
        /// runs; default! only satisfies the nullable analysis until then.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public ISettingsService SettingsService { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlLocalizer<Master.Shared.SharedResource> SharedLocalizer { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewLocalizer Localizer { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed to the page's model, so Html.PartialAsync passes the same IndexViewModel to the
        /// filter panel partial.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<EVVIVIO.Master.Common.ViewModels.IndexViewModel<EVVIVIO.Master.Common.ViewModels.IndexViewModel>> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
