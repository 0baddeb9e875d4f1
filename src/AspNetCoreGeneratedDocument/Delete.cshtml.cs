/*
 * Renders the confirmation page for deleting a work definition (a "Task"), showing its name and
 * description and a form that posts the model Id back to the Delete action. When the model carries
 * an ErrorMessage, it adds an alert that lists dependent processes, schedulers and event
 * subscriptions, each as a link to that item's Edit page. All tag helpers share one
 * `_executionContext` field. ScopeManager.Begin sets it, and RunAndWriteTagHelperAsync runs the
 * helper, writes its output and restores the enclosing context through ScopeManager.End. Because
 * of this, the hidden input inside the form body can reuse the field without losing the form's
 * context.
 */
namespace AspNetCoreGeneratedDocument
{
    using Master.HtmlHelpers;
    using Master.Shared;
    using Master.ViewModels.WorkDefinitions;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Razor.Runtime;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Microsoft.AspNetCore.Razor.TagHelpers;

    [RazorSourceChecksum("Sha256", "e3b8d6c444ef7a389760b92e259632e338a42674151e0ed4dc6edc4c4d2fb768", "/Views/WorkDefinitions/Delete.cshtml")]
    [RazorSourceChecksum("Sha256", "5eebb145f053300b880f2de518a6a33e1d180f3a403dfd965bcf21f208082dc9", "/Views/_ViewImports.cshtml")]
    [RazorCompiledItemMetadata("Identifier", "/Views/WorkDefinitions/Delete.cshtml")]
    [CreateNewOnMetadataUpdate]
    internal sealed class Views_WorkDefinitions_Delete : RazorPage<WorkDefinitionViewModelDelete>
    {
        /// <summary>
        /// Attribute objects are static and shared by every render of the page; each tag helper
        /// setup both reads their Value into a helper property and adds the same object to the
        /// rendered attributes.
        /// </summary>
        private static readonly TagHelperAttribute HiddenTypeAttribute = new TagHelperAttribute("type", "hidden", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute DeleteActionAttribute = new TagHelperAttribute("asp-action", "Delete", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute WorkflowSchemasControllerAttribute = new TagHelperAttribute("asp-controller", "WorkflowSchemas", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute EditActionAttribute = new TagHelperAttribute("asp-action", "Edit", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute SchedulersControllerAttribute = new TagHelperAttribute("asp-controller", "Schedulers", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute EventSubscriptionsControllerAttribute = new TagHelperAttribute("asp-controller", "EventSubscriptions", HtmlAttributeValueStyle.DoubleQuotes);

        /// <summary>
        /// One runner serves every tag helper on the page, because the per-tag state lives in the
        /// execution context passed to it.
        /// </summary>
        private readonly TagHelperRunner _tagHelperRunner = new TagHelperRunner();
        /// <summary>
        /// The context of the tag currently being processed. Begin replaces it and End restores the
        /// parent context, so calls must stay strictly paired.
        /// </summary>
        private TagHelperExecutionContext _executionContext;
        /// <summary>
        /// Holds the string form of an attribute value captured between
        /// BeginWriteTagHelperAttribute and EndWriteTagHelperAttribute.
        /// </summary>
        private string _tagHelperStringValueBuffer;
        private TagHelperScopeManager _scopeManager;
        private FormTagHelper _formTagHelper;
        private RenderAtEndOfFormTagHelper _renderAtEndOfFormTagHelper;
        private InputTagHelper _inputTagHelper;
        private AnchorTagHelper _anchorTagHelper;

        /// <summary>
        /// Properties marked RazorInject are filled from the request's services when the page is
        /// activated, before ExecuteAsync runs.
        /// </summary>
        [RazorInject]
        public IHtmlLocalizer<SharedResource> Localizer { get; private set; }

        [RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        [RazorInject]
        public IUrlHelper Url { get; private set; }

        [RazorInject]
        public IViewComponentHelper Component { get; private set; }

        [RazorInject]
        public IJsonHelper Json { get; private set; }

        /// <summary>
        /// Typed to the page model so DisplayNameFor and DisplayFor can take lambdas over
        /// WorkDefinitionViewModelDelete.
        /// </summary>
        [RazorInject]
        public IHtmlHelper<WorkDefinitionViewModelDelete> Html { get; private set; }

        /// <summary>
        /// Created lazily on first use. The start and end writing-scope callbacks let tag helper
        /// bodies be captured instead of written straight to the page.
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

        public override async Task ExecuteAsync()
        {
            WriteLiteral("\n");
            WriteLiteral("\n");
            // Fills the view's Title entry from the localized "Task" and "Delete" strings so a
            // layout can read it.
            ViewData["Title"] = TitleHelper.Title(new string[] { Localizer["Task"].Value, Localizer["Delete"].Value });
            WriteLiteral("\n<div class=\"row page-form-title\">\n    <div class=\"col-md-3\">\n        <h6>");
            Write(Localizer["Delete"]);
            WriteLiteral("</h6>\n    </div>\n</div>\n<div class=\"page-form\">\n    <h4>");
            Write(Localizer["Task"]);
            WriteLiteral("</h4>\n    <div class=\"row form-group\">\n        <div class=\"col\">\n            ");
            Write(Localizer["EnsureDelete"]);
            WriteLiteral("\n        </div>\n    </div>\n    <dl class=\"row form-group\">\n        <dt class=\"col-md-2\">\n            ");
            Write(Html.DisplayNameFor(model => model.Name));
            WriteLiteral("\n        </dt>\n        <dd class=\"col-md-10\">\n            ");
            Write(Html.DisplayFor(model => model.Name));
            WriteLiteral("\n        </dd>\n    </dl>\n    <dl class=\"row form-group\">\n        <dt class=\"col-md-2\">\n            ");
            Write(Html.DisplayNameFor(model => model.Description));
            WriteLiteral("\n        </dt>\n        <dd class=\"col-md-10 multiline\">");
            Write(Html.DisplayFor(model => model.Description));
            WriteLiteral("</dd>\n    </dl>\n    ");

            // The form's body is not written here: WriteFormContentAsync is passed as the body
            // delegate and only runs when the form's content is produced inside
            // RunAndWriteTagHelperAsync.
            _executionContext = ScopeManager.Begin("form", TagMode.StartTagAndEndTag, "e3b8d6c444ef7a389760b92e259632e338a42674151e0ed4dc6edc4c4d2fb76810618", WriteFormContentAsync);
            _formTagHelper = CreateTagHelper<FormTagHelper>();
            _executionContext.Add(_formTagHelper);
            // This helper is added alongside the form helper so that content deferred by other
            // helpers can be emitted at the end of the form.
            _renderAtEndOfFormTagHelper = CreateTagHelper<RenderAtEndOfFormTagHelper>();
            _executionContext.Add(_renderAtEndOfFormTagHelper);
            // Only the action is set, so the form helper resolves the controller from the current
            // request's route.
            _formTagHelper.Action = (string)DeleteActionAttribute.Value;
            _executionContext.AddTagHelperAttribute(DeleteActionAttribute);
            // This call also runs WriteFormContentAsync, which begins and ends its own input scope
            // before control returns here.
            await RunAndWriteTagHelperAsync();
            WriteLiteral("\n</div>\n\n");

            // The whole alert is skipped when ErrorMessage is null. Each dependent list below is
            // additionally skipped when it is null or empty.
            if (Model.ErrorMessage != null)
            {
                WriteLiteral("    <br />\n");
                WriteLiteral("    <div class=\"alert alert-danger alert-dismissible\">\n        <br />\n        <p>\n            <strong>");
                Write(Model.ErrorMessage);
                WriteLiteral("</strong>\n        </p>\n\n");

                if (Model.DependentProcesses != null && Model.DependentProcesses.Count > 0)
                {
                    WriteLiteral("            <p><strong>");
                    Write(Localizer["DependentProcessesOnTask"]);
                    WriteLiteral("</strong></p>\n");
                    await WriteDependentLinksAsync(Model.DependentProcesses, WorkflowSchemasControllerAttribute,
                        "e3b8d6c444ef7a389760b92e259632e338a42674151e0ed4dc6edc4c4d2fb76816328",
                        "                <p>\n                    ", "\n                </p>\n");
                }
                WriteLiteral("\n");

                // The local is reused for the subscriptions check below; it only guards the null
                // and count tests, while the calls still read the model properties.
                Dictionary<long, string> dependents = Model.DependentSchedulers;
                if (dependents != null && dependents.Count > 0)
                {
                    WriteLiteral("            <p><strong>");
                    Write(Localizer["DependentSchedulersOnTask"]);
                    WriteLiteral("</strong></p>\n");
                    await WriteDependentLinksAsync(Model.DependentSchedulers, SchedulersControllerAttribute,
                        "e3b8d6c444ef7a389760b92e259632e338a42674151e0ed4dc6edc4c4d2fb76820071",
                        "                <p>\n                    ", "\n                </p>\n");
                }
                WriteLiteral("\n");

                dependents = Model.DependentSubscriptions;
                if (dependents != null && dependents.Count > 0)
                {
                    WriteLiteral("\t\t\t<p><strong>");
                    Write(Localizer["DependentSubscriptionsOnTask"]);
                    WriteLiteral("</strong></p>\n");
                    await WriteDependentLinksAsync(Model.DependentSubscriptions, EventSubscriptionsControllerAttribute,
                        "e3b8d6c444ef7a389760b92e259632e338a42674151e0ed4dc6edc4c4d2fb76823614",
                        "\t\t\t\t<p>\n\t\t\t\t\t", "\n\t\t\t\t</p>\n");
                }
                WriteLiteral("    </div>\n");
            }
        }

        /// <summary>
        /// Runs as the form's body. The input scope it opens is closed again in
        /// RunAndWriteTagHelperAsync, which restores `_executionContext` to the form's context.
        /// </summary>
        private async Task WriteFormContentAsync()
        {
            WriteLiteral("\n        <div class=\"row form-group\">\n            <div class=\"col-md-4 element-form-buttons\">\n                ");

            // A self-closing tag has no body, so the body delegate just returns a completed task.
            _executionContext = ScopeManager.Begin("input", TagMode.SelfClosing, "e3b8d6c444ef7a389760b92e259632e338a42674151e0ed4dc6edc4c4d2fb76811012", () => Task.CompletedTask);
            _inputTagHelper = CreateTagHelper<InputTagHelper>();
            _executionContext.Add(_inputTagHelper);
            _inputTagHelper.InputTypeName = (string)HiddenTypeAttribute.Value;
            _executionContext.AddTagHelperAttribute(HiddenTypeAttribute);
            // Binding asp-for to model.Id names the hidden field "Id", so the posted form carries
            // the identifier of the work definition to delete.
            _inputTagHelper.For = ModelExpressionProvider.CreateModelExpression(ViewData, model => model.Id);
            _executionContext.AddTagHelperAttribute("asp-for", _inputTagHelper.For, HtmlAttributeValueStyle.DoubleQuotes);
            await RunAndWriteTagHelperAsync();

            WriteLiteral("\n                <input type=\"submit\"");
            // Builds the submit button's value attribute from the localized "Delete_Button" text
            // rather than from a fixed literal.
            BeginWriteAttribute("value", " value=\"", 1205, "\"", 1240, 1);
            WriteAttributeValue("", 1213, Localizer["Delete_Button"], 1213, 27, false);
            EndWriteAttribute();
            WriteLiteral(" class=\"btn element-form-btn-delete element-form-button\" />\n\t\t\t\t<a onclick=\"redirectToSourceUrl('WorkDefinitions');\" class=\"element-form-button-back\">");
            Write(Localizer["Back_Button"]);
            WriteLiteral("</a>\n            </div>\n        </div>\n    ");
        }

        /// <summary>
        /// Writes one link per dictionary entry, wrapped in itemStart and itemEnd. The key becomes
        /// the link's "id" route value and the value becomes the link text. For example, the entry
        /// 42 → "Nightly" with the Schedulers attribute yields a link to the Schedulers Edit action
        /// with id "42" and the text "Nightly". An empty dictionary writes nothing.
        /// </summary>
        private async Task WriteDependentLinksAsync(Dictionary<long, string> items, TagHelperAttribute controllerAttribute, string uniqueId, string itemStart, string itemEnd)
        {
            foreach (KeyValuePair<long, string> item in items)
            {
                WriteLiteral(itemStart);

                // The body lambda captures the current loop item, so each link's text is that
                // entry's value.
                _executionContext = ScopeManager.Begin("a", TagMode.StartTagAndEndTag, uniqueId, () =>
                {
                    Write(item.Value);
                    return Task.CompletedTask;
                });
                _anchorTagHelper = CreateTagHelper<AnchorTagHelper>();
                _executionContext.Add(_anchorTagHelper);
                _anchorTagHelper.Controller = (string)controllerAttribute.Value;
                _executionContext.AddTagHelperAttribute(controllerAttribute);
                _anchorTagHelper.Action = (string)EditActionAttribute.Value;
                _executionContext.AddTagHelperAttribute(EditActionAttribute);
                // Writing to RouteValues["id"] needs an existing dictionary; if the helper exposes
                // none, rendering stops with an InvalidOperationException.
                if (_anchorTagHelper.RouteValues == null)
                {
                    throw new InvalidOperationException(InvalidTagHelperIndexerAssignment("asp-route-id", "Microsoft.AspNetCore.Mvc.TagHelpers.AnchorTagHelper", "RouteValues"));
                }
                BeginWriteTagHelperAttribute();
                // The long key is written into an attribute buffer, so the route value is its
                // string form (42 becomes "42").
                WriteLiteral((object)item.Key);
                _tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                _anchorTagHelper.RouteValues["id"] = _tagHelperStringValueBuffer;
                // The same string stored in RouteValues is also recorded as the asp-route-id
                // attribute on the execution context.
                _executionContext.AddTagHelperAttribute("asp-route-id", _anchorTagHelper.RouteValues["id"], HtmlAttributeValueStyle.DoubleQuotes);
                await RunAndWriteTagHelperAsync();

                WriteLiteral(itemEnd);
            }
        }

        /// <summary>
        /// Shared completion step for every tag helper: it runs the helpers, writes the result and
        /// closes the scope.
        /// </summary>
        private async Task RunAndWriteTagHelperAsync()
        {
            await _tagHelperRunner.RunAsync(_executionContext);
            // When no helper set the content itself, the body delegate given to Begin is executed
            // to supply it. This is where the form body and the link text are produced.
            if (!_executionContext.Output.IsContentModified)
            {
                await _executionContext.SetOutputContentAsync();
            }
            Write(_executionContext.Output);
            // End pops the scope and returns the enclosing context. This keeps the form's context
            // valid after its nested input has been rendered.
            _executionContext = ScopeManager.End();
        }
    }
}
