/*
 * Renders a multi-select list of agent groups inside a fieldset and builds the items that list
 * needs. A caller first runs Compose over agent group data and the currently chosen ids. It then
 * passes the resulting list in as AgentGroupsSelectList. BuildRenderTree turns each item into one
 * option of a select wrapped in a FormField. Each option carries the group's access group ids in a
 * data attribute, so page scripts can read them.
 */
using Master.Pages.Common.Elements;
using Master.ViewModels.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Master.Shared;

namespace Master.Pages.WorkDefinitions.Components
{
    public class AgentGroupsConfigurationFieldset : OobSwappableComponent
    {
        /// <summary>
        /// Keeps the order of agentGroups and makes one item per group. A group with Id 5, Name
        /// "Support", AgentCount 3 and AccessGroupIds [4, 7] gives Value "5", Text "Support (3)"
        /// and AccessGroups "4,7". An empty id list gives "". A null selectedIds leaves every item
        /// unselected. Disabled is never set here.
        /// </summary>
        public static AgentGroupsConfigurationFieldsetViewModel Compose(
            List<Master.Services.Htmx.HtmxAgentGroupDto> agentGroups,
            List<long> selectedIds)
        {
            return new AgentGroupsConfigurationFieldsetViewModel
            {
                AgentGroupsSelectList = agentGroups.Select(ag => new AccessGroupSelectListItem
                {
                    Value = ag.Id.ToString(),
                    Text = $"{ag.Name} ({ag.AgentCount})",
                    AccessGroups = string.Join(",", ag.AccessGroupIds),
                    Selected = selectedIds?.Contains(ag.Id) ?? false
                }).ToList()
            };
        }

        [Inject]
        public IStringLocalizer<SharedResource> Localizer { get; set; } = default!;

        [Inject]
        private Microsoft.AspNetCore.Mvc.ViewFeatures.IFileVersionProvider FileVersionProvider { get; set; } = default!;

        [Parameter, EditorRequired]
        public List<AccessGroupSelectListItem> AgentGroupsSelectList { get; set; } = [];

        public record AgentGroupsConfigurationFieldsetViewModel
        {
            public required List<AccessGroupSelectListItem> AgentGroupsSelectList { get; init; }
        }

        public record AgentGroupsConfigurationModel(List<long> AgentGroupId, long? AccessGroupId);

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "fieldset");
            // The fixed id is how this fieldset is found in the page; the base class's
            // SwapModeAttributes are spread onto it as given.
            __builder.AddAttribute(1, "id", "agentGroupsConfigurationFields");
            __builder.AddMultipleAttributes(2, SwapModeAttributes);
            __builder.AddAttribute(3, "b-lrrmucugpy");
            __builder.OpenComponent<Master.Pages.Common.Elements.FormField>(4);
            __builder.AddComponentParameter(5, "Label", (string)((IStringLocalizer)Localizer)["AgentGroups"]);
            __builder.AddComponentParameter(6, "InputId", "agentGroupId");
            __builder.AddAttribute(7, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(8, "select");
                __builder2.AddAttribute(9, "id", "agentGroupId");
                // Every selected option's Value is posted under the form name AgentGroupIds.
                __builder2.AddAttribute(10, "name", "AgentGroupIds");
                __builder2.AddAttribute(11, "class", "form-control htmx-select-multiple");
                __builder2.AddAttribute(12, "multiple", "multiple");
                __builder2.AddAttribute(13, "b-lrrmucugpy");
                // An empty list renders an empty select; options carry no key, so re-renders match
                // them by position.
                foreach (var item in AgentGroupsSelectList)
                {
                    __builder2.OpenElement(14, "option");
                    __builder2.AddAttribute(15, "value", item.Value);
                    // A bool attribute is written only when true and omitted when false, so
                    // unselected and enabled options carry no such attribute.
                    __builder2.AddAttribute(16, "selected", item.Selected);
                    __builder2.AddAttribute(17, "disabled", item.Disabled);
                    __builder2.AddAttribute(18, "data-access-groups", item.AccessGroups);
                    __builder2.AddAttribute(19, "b-lrrmucugpy");
                    __builder2.AddContent(20, item.Text);
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
