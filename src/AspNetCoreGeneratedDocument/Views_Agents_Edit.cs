/*
 * Renders the agent edit page as HTML. ExecuteAsync sets the page title and writes a POST form
 * bound to AgentViewModelEdit, with fields for the name, the read-only key, the description, the
 * host, an optional access group, agent groups, optional notification settings and a credential
 * checkbox with its extra-parameter partial. After the form it writes a table of dependent work
 * definitions, then scripts. The Razor runtime fills the RazorInject properties before
 * ExecuteAsync runs. Output is written strictly in sequence, so each literal fragment and the
 * Write call next to it must stay together to keep the tags balanced.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Master.ViewModels.Agents;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Localization;
    using global::Microsoft.AspNetCore.Mvc.Razor;
    using global::Microsoft.AspNetCore.Mvc.Razor.Internal;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// The identifier maps this compiled class to the view path "/Views/Agents/Edit.cshtml", which
    /// is how view lookup finds it.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadata("Identifier", "/Views/Agents/Edit.cshtml")]
    internal sealed class Views_Agents_Edit : RazorPage<AgentViewModelEdit>
    {
        /// <summary>
        /// Supplies the title words shared with other views, while Localizer below supplies this
        /// view's own strings.
        /// </summary>
        [RazorInject]
        public IHtmlLocalizer<global::Master.Shared.SharedResource> SharedLocalizer { get; private set; }

        [RazorInject]
        public IViewLocalizer Localizer { get; private set; }

        [RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        /// <summary>
        /// Used both for the dependent work definition links and for resolving the agents script
        /// path.
        /// </summary>
        [RazorInject]
        public IUrlHelper Url { get; private set; }

        [RazorInject]
        public IViewComponentHelper Component { get; private set; }

        [RazorInject]
        public IJsonHelper Json { get; private set; }

        /// <summary>
        /// Typed to the model so the lambda expressions give each input the name and id that model
        /// binding reads back on post.
        /// </summary>
        [RazorInject]
        public IHtmlHelper<AgentViewModelEdit> Html { get; private set; }

        public override async Task ExecuteAsync()
        {
            WriteLiteral("\n\n\n");

            // Both title parts are localized before being handed to TitleHelper, so the title
            // follows the request culture.
            ViewData["Title"] = global::Master.HtmlHelpers.TitleHelper.Title(new[] { SharedLocalizer["Agent"].Value, SharedLocalizer["Edit"].Value });
            // A plain cast, so a HostsList entry of any other type throws InvalidCastException,
            // while a missing entry gives null.
            SelectList hostsSelectList = (SelectList)ViewData["HostsList"];

            WriteLiteral("\n<div class=\"row\" style=\"margin-top: 20px; margin-bottom: 20px; margin-left: 0\">\n    <div class=\"col-md-3\">\n        ");
            // The cast to object is needed because the branches are a string and a localized HTML
            // string, which have no common type. A disabled model leaves the title cell empty.
            Write(Model.IsDisabled ? (object)"" : Localizer["Title"]);
            WriteLiteral("\n    </div>\n    <div class=\"col-md-6\"></div>\n</div>\n\n<h4 style=\"margin-left: 15px\">");
            Write(Localizer["Subtitle_name"]);
            WriteLiteral("</h4>\n\n<div style=\"margin-left: 15px\">\n\n    ");

            // Disposing the form writes the closing form tag, so every field written inside this
            // block belongs to the form. A null controller name posts to the Edit action of the
            // current controller.
            using (Html.BeginForm("Edit", null, FormMethod.Post, new { id = "AgentForm" }))
            {
                WriteLiteral("\n\n        <fieldset ");
                // A disabled fieldset disables every control inside it, and browsers do not submit
                // the values of disabled controls.
                Write(Model.IsDisabled ? "disabled" : "");
                WriteLiteral(">\n\n            ");
                Write(Html.ValidationSummary(false, null, new { @class = "text-danger" }));
                WriteLiteral("\n\n            ");
                // Id and IsRobotErrorNotificationUsed go back as hidden fields so the posted model
                // keeps them. The flag also decides whether the notification rows further down are
                // rendered.
                Write(Html.HiddenFor(model => model.Id));
                WriteLiteral("\n            ");
                Write(Html.HiddenFor(model => model.IsRobotErrorNotificationUsed));

                WriteLiteral("\n\n            <div class=\"row\" style=\"margin-top: 20px; margin-bottom: 10px;\">\n                <div class=\"col-md-3\">\n                    ");
                Write(Html.LabelFor(model => model.Name, new { @class = "control-label" }));
                WriteLiteral("\n                </div>\n                <div class=\"col-md-6\">\n                    ");
                Write(Html.TextBoxFor(model => model.Name, new { @class = "form-control element-form-select" }));
                WriteLiteral("\n                </div>\n            </div>\n\n");

                WriteLiteral("            <div class=\"row\" style=\"margin-bottom: 10px;\">\n                <div class=\"col-md-3\">\n                    ");
                Write(Html.LabelFor(model => model.AgentKey, new { @class = "control-label" }));
                WriteLiteral("\n                </div>\n                <div class=\"col-md-6\">\n                    ");
                // Readonly rather than disabled, so the key is still submitted with the form even
                // though it cannot be edited.
                Write(Html.TextBoxFor(model => model.AgentKey, new { @class = "form-control element-form-select", @readonly = "readonly" }));
                WriteLiteral("\n                    ");
                Write(Html.ValidationMessageFor(model => model.AgentKey, null, new { @class = "text-danger" }));
                WriteLiteral("\n                </div>\n            </div>\n\n");

                WriteLiteral("            <div class=\"row\" style=\"margin-bottom: 10px;\">\n                <div class=\"col-md-3\">\n                    ");
                Write(Html.LabelFor(model => model.Description, new { @class = "control-label" }));
                WriteLiteral("\n                </div>\n                <div class=\"col-md-6\">\n                    ");
                Write(Html.TextAreaFor(model => model.Description, new { @class = "form-control", rows = 3 }));
                WriteLiteral("\n                    ");
                Write(Html.ValidationMessageFor(model => model.Description, null, new { @class = "text-danger" }));
                WriteLiteral("\n                </div>\n            </div>\n\n");

                WriteLiteral("             <div class=\"row\" style=\"margin-bottom: 10px;\">\n                <div class=\"col-md-3\">\n                    ");
                Write(Html.LabelFor(model => model.HostId, new { @class = "control-label" }));
                WriteLiteral("\n                </div>\n                <div class=\"col-md-6\">\n                    ");
                // The empty option label adds a first option with an empty value, so the list can
                // show no host selected.
                Write(Html.DropDownListFor(model => model.HostId, hostsSelectList, "", new { id = "hostsList", @class = "form-control" }));
                WriteLiteral("\n                    ");
                Write(Html.ValidationMessageFor(model => model.HostId, null, new { @class = "text-danger" }));
                WriteLiteral("\n                </div>\n            </div>\n\n");

                // The access group row appears only when at least one group exists. Without the
                // row, AccessGroupId is not posted at all.
                if (Model.AccessGroupsList.Any())
                {
                    WriteLiteral("                <div class=\"row\" style=\"margin-bottom: 10px;\">\n                    <div class=\"col-md-3\">\n                        ");
                    Write(Html.LabelFor(model => model.AccessGroupId, new { @class = "control-label" }));
                    WriteLiteral("\n                    </div>\n                    <div class=\"col-md-6\">\n\t\t\t\t\t\t");
                    Write(Html.DropDownListFor(model => model.AccessGroupId, Model.AccessGroupsList, "", new { id = "accessGroupsList", @class = "form-control" }));
                    WriteLiteral("\n\t\t\t\t\t\t");
                    Write(Html.ValidationMessageFor(model => model.AccessGroupId, null, new { @class = "text-danger" }));
                    WriteLiteral("\n                    </div>\n                </div>\n");
                }

                WriteLiteral("\n\t\t\t<div class=\"row\" style=\"margin-bottom: 10px;\">\n\t\t\t\t<div class=\"col-md-3\">\n\t\t\t\t\t");
                Write(Html.LabelFor(model => model.SelectedAgentGroupIds));
                WriteLiteral("\n\t\t\t\t</div>\n\t\t\t\t<div class=\"col-md-6 multiple-selection\">\n\t\t\t\t\t");
                // Every selected option is posted under SelectedAgentGroupIds. The select gets the
                // id SelectedAgentGroupIds, which the closing script passes to
                // applyMultipleSelect.
                Write(Html.ListBoxFor(model => model.SelectedAgentGroupIds, Model.AgentGroupsList, new { multiple = "multiple", @class = "form-control element-form-select" }));
                WriteLiteral("\n\t\t\t\t\t");
                Write(Html.ValidationMessageFor(model => model.SelectedAgentGroupIds, null, new { @class = "text-danger" }));
                WriteLiteral("\n\t\t\t\t</div>\n\t\t\t</div>\n\n");

                // Rendered only when the flag is true. Otherwise the SelectedNotificationStatuses
                // element is absent, even though the closing script still names it.
                if (Model.IsRobotErrorNotificationUsed)
                {
                    WriteLiteral("                <div class=\"row\" style=\"margin-bottom: 10px;\">\n                    <div class=\"col-md-3\">\n                        ");
                    Write(Html.LabelFor(model => model.NotificationEmail, new { @class = "control-label" }));
                    WriteLiteral("\n                    </div>\n                    <div class=\"col-md-6\">\n                        ");
                    Write(Html.TextBoxFor(model => model.NotificationEmail, new { @class = "form-control" }));
                    WriteLiteral("\n                        ");
                    Write(Html.ValidationMessageFor(model => model.NotificationEmail, null, new { @class = "text-danger" }));
                    WriteLiteral("\n                    </div>\n                </div>\n");

                    WriteLiteral("                <div class=\"row\" style=\"margin-bottom: 10px;\">\n                    <div class=\"col-md-3\">\n                        ");
                    Write(Html.LabelFor(model => model.NotificationStatusesList));
                    WriteLiteral("\n                    </div>\n                    <div class=\"col-md-6 multiple-selection\">\n                        ");
                    Write(Html.ListBoxFor(model => model.SelectedNotificationStatuses, Model.NotificationStatusesList, new { multiple = "multiple", @class = "form-control" }));
                    WriteLiteral("\n                    </div>\n                </div>\n");
                }

                WriteLiteral("\n            <div class=\"row\" style=\"margin-bottom: 10px;\">\n                <div class=\"col-md-3\">\n                    <div style=\"display: flex;\">\n                        <label class=\"control-label\">");
                Write(Localizer["Agent_WithCredential"]);
                WriteLiteral("</label>\n                        <a class=\"field-infolink\" target=\"_blank\" href=\"");
                Write(global::Master.HtmlHelpers.UserHintHelper.GetKnowledgeBasePageUrl("rdp"));
                WriteLiteral("\"></a>\n                    </div>\n                </div>\n                <div class=\"col-md-6\">\n                    ");
                // The component renders statically with no interactivity, so the checkbox behaves
                // as plain HTML. It posts "true" under WithCredential only when checked, and its
                // click handler receives the id of the additionParams container.
                Write(await Html.RenderComponentAsync<global::Master.Pages.Common.Elements.Checkbox>(RenderMode.Static, new
                {
                    Label = "",
                    AdditionalAttributes = new Dictionary<string, object>()
                    {
                        ["id"] = "Agent_WithCredential",
                        ["name"] = "WithCredential",
                        ["value"] = "true",
                        ["checked"] = Model.WithCredential,
                        ["onclick"] = "withCredentialChecked('additionParams')"
                    }
                }));
                WriteLiteral("\n                </div>\n            </div>\n\n");

                // The partial is written in both branches and only the display style differs. This
                // lets the client show or hide the credential fields without a reload, and the
                // fields exist in the page either way.
                if (Model.WithCredential)
                {
                    WriteLiteral("                <div id=\"additionParams\" style=\"display:block\">\n                    ");
                    Write(await Html.PartialAsync("_AdditionParams", Model));
                    WriteLiteral("\n                </div>\n");
                }
                else
                {
                    WriteLiteral("                <div id=\"additionParams\" style=\"display:none\">\n                    ");
                    Write(await Html.PartialAsync("_AdditionParams", Model));
                    WriteLiteral("\n                </div>\n");
                }

                // The submit button posts the form above, while the back link runs
                // redirectToSourceUrl with "Agents" instead of submitting.
                WriteLiteral("\n            <div class=\"row\" style=\"margin-bottom: 10px;\">\n                <div class=\"col-md-4 element-form-buttons\">\n                    <input type=\"submit\" value=\"");
                Write(Localizer["Save_button"]);
                WriteLiteral("\" class=\"btn btn-primary element-form-button\" />\n\t\t\t\t\t<a class=\"element-form-button-back\" onclick=\"redirectToSourceUrl('Agents');\">");
                Write(Localizer["Back_button"]);
                WriteLiteral("</a>\n                </div>\n                <div class=\"col-md-5\"></div>\n            </div>\n\n        </fieldset>\n\n    ");
            }

            WriteLiteral("\n\n");

            // Checked for null before Any, so the card is skipped when the list is null or empty.
            // It sits outside the form, so nothing in it is posted.
            if (Model.DependentTasks != null && Model.DependentTasks.Any())
            {
                WriteLiteral("        <div class=\"col-md-8\">\n            <div class=\"card\">\n                <div class=\"card-header\">\n                    ");
                Write(Localizer["DependentWorkDefinitionsCardHeader"]);
                WriteLiteral("\n                </div>\n                <div class=\"card-body\">\n                    <table class=\"related-table\">\n");

                foreach (var record in Model.DependentTasks)
                {
                    WriteLiteral("                            <tr>\n                                <td class=\"first-col-data\"><a href=\"");
                    // Each row links to the WorkDefinitions Edit action with the record id as a
                    // route value. Write HTML-encodes the name, description, group, project and
                    // status text.
                    Write(Url.Action("Edit", "WorkDefinitions", new { id = record.Id }));
                    WriteLiteral("\">");
                    Write(record.Name);
                    WriteLiteral("</a></td>\n                                <td class=\"table-data-others\">");
                    Write(record.Description);
                    WriteLiteral("</td>\n                                <td class=\"table-data-others\">");
                    Write(record.AccessGroupName);
                    WriteLiteral("</td>\n                                <td class=\"table-data-others\">");
                    Write(record.ProjectName);
                    WriteLiteral("</td>\n                                <td class=\"table-data-others\">");
                    Write(record.Status);
                    WriteLiteral("</td>\n                            </tr>\n");
                }

                WriteLiteral("                    </table>\n                </div>\n            </div>\n        </div>\n");
            }

            WriteLiteral("\n</div>\n\n");
            // Written before the inline script, which calls applyMultipleSelect on elements that
            // already exist in the page by then.
            Write(await Html.PartialAsync("_MultipleSelectPartial"));
            WriteLiteral("\n\n");

            // AddFileVersionToPath appends a version query string derived from the file content,
            // so browsers fetch the script again after it changes.
            var fileVersionProvider = Context.RequestServices.GetRequiredService<IFileVersionProvider>();
            WriteLiteral("<script src=\"");
            Write(fileVersionProvider.AddFileVersionToPath(Context.Request.PathBase, Url.Content("~/js/agents/agents.js")));
            WriteLiteral("\"></script>");

            // These ids match the ones ListBoxFor generated from the property names, and
            // customizeSelect2List targets the ids set on the two dropdowns.
            WriteLiteral("\n\n<script>\n\n    applyMultipleSelect(\"SelectedNotificationStatuses\");\n    applyMultipleSelect(\"SelectedAgentGroupIds\");\n\n    let withCredential = \"");
            // Write of a bool emits "True" or "False", and the script compares that text with
            // "False". For example, a non-empty Password writes "False", so withCredential is true
            // and the password box gets the masked placeholder.
            Write(string.IsNullOrEmpty(Model.Password));
            WriteLiteral("\" === \"False\";\n\n    if (withCredential) {\n        $(document).ready(function () {\n            $(\"#Agent_Password\").attr(\"placeholder\", \"**********\");\n        });\n    }\n\n    customizeSelect2List(\"#hostsList\");\n    customizeSelect2List(\"#accessGroupsList\");\n\n</script>\n");
        }
    }
}
