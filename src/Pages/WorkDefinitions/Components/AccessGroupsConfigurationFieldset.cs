/*
 * Renders a fieldset holding a labelled select list of access groups, fed by AccessGroupsList.
 * When the htmx-select-updated event reaches the fieldset, htmx posts to
 * /WorkDefinitions/UpdateAccessGroup and swaps in the response.
 */
using Master.Pages.Common.Elements;
using Master.Pages.WorkDefinitions.Responses;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.WorkDefinitions.Components;

/// <summary>
/// Razor Component for the AccessGroupsConfigurationFieldset
/// </summary>
public class AccessGroupsConfigurationFieldset : OobSwappableComponent
{
  /// <summary>
  /// Supplies the localized "AccessGroup" label text.
  /// </summary>
  [Inject]
  private IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

  [Inject]
  private IFileVersionProvider FileVersionProvider { get; set; } = null!;

  /// <summary>
  /// Gets or sets a list of selectable access groups.
  /// </summary>
  [Parameter, EditorRequired]
  public List<SelectListItem> AccessGroupsList { get; set; } = [];

  protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
  {
    __builder.OpenElement(0, "fieldset");
    __builder.AddAttribute(1, "id", "accessGroupsConfigurationFields");
    __builder.AddAttribute(2, "hx-trigger", "htmx-select-updated");
    __builder.AddAttribute(3, "hx-post", "/WorkDefinitions/UpdateAccessGroup");
    // The response replaces the fieldset itself, so later changes only post again if the returned
    // markup carries these attributes too.
    __builder.AddAttribute(4, "hx-swap", "outerHTML");
    __builder.OpenComponent<FormField>(5);
    __builder.AddComponentParameter(6, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
Localizer["AccessGroup"]));
    // Matches SelectId below, so the label points at the select.
    __builder.AddComponentParameter(7, "InputId", "accessGroupId");
    __builder.AddAttribute(8, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
      __builder2.OpenComponent<HtmxSelect<SelectListItem>>(9);
      __builder2.AddComponentParameter(10, "SelectId", "accessGroupId");
      // The posted form field name, distinct from the element id above.
      __builder2.AddComponentParameter(11, "SelectName", "AccessGroupId");
      // Items with Selected set decide the initial choice.
      __builder2.AddComponentParameter(12, "Items", AccessGroupsList);
      __builder2.CloseComponent();
    }
    ));
    __builder.CloseComponent();
    __builder.CloseElement();
  }
}
