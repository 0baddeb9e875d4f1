/*
 * Renders an htmx-driven fieldset holding the access group dropdown. When the dropdown raises
 * htmx-select-updated, the fieldset posts to /WorkDefinitions/UpdateAccessGroup and replaces
 * itself with the returned markup. The items come from AccessGroupsList, and the label text is
 * looked up through the shared localizer.
 */
using Master.Pages.Common.Elements;
using Master.Pages.WorkDefinitions.Events;
using Master.Shared;
using Master.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using static Master.Pages.WorkDefinitions.Components.WorkDefinitionConstants;

namespace Master.Pages.WorkDefinitions.Components;

public class AccessGroupsConfigurationFieldset : OobSwappableComponent
{
    [Inject]
    private IStringLocalizer<SharedResource> Localizer { get; set; } = default!;

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = default!;

    [Parameter, EditorRequired]
    public List<SelectListItem> AccessGroupsList { get; set; } = [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "id", "accessGroupsConfigurationFields");
        // The request fires only on the htmx-select-updated event, not on every change or click
        // inside the fieldset.
        builder.AddAttribute(2, "hx-trigger", "htmx-select-updated");
        builder.AddAttribute(3, "hx-post", "/WorkDefinitions/UpdateAccessGroup");
        // outerHTML replaces the fieldset element itself, so the response must render a fieldset
        // with the same id and hx attributes, or later selections stop posting.
        builder.AddAttribute(4, "hx-swap", "outerHTML");

        builder.OpenComponent<FormField>(5);
        builder.AddComponentParameter(6, "Label", Localizer["AccessGroup"].Value);
        builder.AddComponentParameter(7, "InputId", "accessGroupId");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.OpenComponent<HtmxSelect<SelectListItem>>(9);
            childBuilder.AddComponentParameter(10, "Id", "accessGroupId");
            // AccessGroupId is the form name the selected value is sent under, while accessGroupId
            // is only the element id that the label is bound to.
            childBuilder.AddComponentParameter(11, "Name", "AccessGroupId");
            childBuilder.AddComponentParameter(12, "Items", AccessGroupsList);
            childBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
