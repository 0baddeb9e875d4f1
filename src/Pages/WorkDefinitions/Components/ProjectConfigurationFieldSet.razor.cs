/*
 * Renders a fieldset with a project select and a project-version select. When an
 * htmx-select-updated event reaches the fieldset, it posts to
 * /WorkDefinitions/UpdateProjectInfoFields. Compose builds the two item lists, marking which
 * entries are selected, in the same shape as the component's Projects and ProjectVersions
 * parameters. The fieldset also carries swap attributes from the base class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using Master.Pages.Common.Elements;
using Master.Services.Htmx;
using Master.Shared;
using Master.ViewModels.Utils;

namespace Master.Pages.WorkDefinitions.Components;

public class ProjectConfigurationFieldSet : OobSwappableComponent
{
    [Parameter] public List<AccessGroupSelectListItem> Projects { get; set; } = [];
    [Parameter] public List<AccessGroupSelectListItem> ProjectVersions { get; set; } = [];

    [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; } = null!;
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    /// <summary>
    /// An item is Selected only when its Id equals the given id, so a null id selects nothing. For
    /// example, selectedProjectId 5 marks just the project with Id 5. Version items get no
    /// AccessGroups, unlike projects.
    /// </summary>
    public static ProjectConfigurationFieldSetViewModel Compose(
        List<HtmxProjectDto> projects,
        List<HtmxProjectVersionDto> versions,
        long? selectedProjectId,
        long? selectedVersionId) => new()
    {
        Projects = projects.Select(p => new AccessGroupSelectListItem
        {
            Value = p.Id.ToString(),
            Text = p.Name,
            AccessGroups = p.AccessGroupId?.ToString(),
            Selected = p.Id == selectedProjectId
        }).ToList(),
        ProjectVersions = versions.Select(v => new AccessGroupSelectListItem
        {
            Value = v.Id.ToString(),
            Text = v.Version,
            Selected = v.Id == selectedVersionId
        }).ToList()
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "id", "projectConfigurationFields");
        // The fieldset listens for this event as it bubbles up from a select inside it.
        builder.AddAttribute(2, "hx-trigger", "htmx-select-updated");
        builder.AddAttribute(3, "hx-post", "/WorkDefinitions/UpdateProjectInfoFields");
        builder.AddMultipleAttributes(4, SwapModeAttributes);

        builder.OpenComponent<FormField>(5);
        builder.AddComponentParameter(6, "Label", Localizer["Project"].Value);
        builder.AddComponentParameter(7, "InputId", "projectId");
        // Render fragments may reuse the outer builder's sequence numbers, but each number here
        // stays unique and constant, so Blazor's diffing stays stable.
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(projectField =>
        {
            projectField.OpenComponent<HtmxSelect<AccessGroupSelectListItem>>(9);
            projectField.AddComponentParameter(10, "SelectId", "projectId");
            projectField.AddComponentParameter(11, "Items", Projects);
            projectField.AddComponentParameter(12, "SelectName", "ProjectId");
            projectField.CloseComponent();
        }));
        builder.CloseComponent();

        // Literal whitespace between the two form fields, matching the spacing that markup
        // rendering would produce.
        builder.AddMarkupContent(13, "\r\n\r\n    ");

        builder.OpenComponent<FormField>(14);
        builder.AddComponentParameter(15, "Label", Localizer["UsedProjectVersionId"].Value);
        builder.AddComponentParameter(16, "InputId", "usedProjectVersionId");
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(versionField =>
        {
            versionField.OpenComponent<Select>(18);
            versionField.AddComponentParameter(19, "id", "usedProjectVersionId");
            versionField.AddComponentParameter(20, "name", "UsedProjectVersionId");
            versionField.AddAttribute(21, "ChildContent", (RenderFragment)(options =>
            {
                // A leading option with no version id stands for the current version.
                options.OpenElement(22, "option");
                options.AddAttribute(23, "value");
                // It is selected when no version is selected, and also when ProjectVersions is
                // empty, because All returns true on an empty list.
                options.AddAttribute(24, "selected", ProjectVersions.All(pv => !pv.Selected));
                options.AddContent(25, Localizer["ActualVersion_text"].Value);
                options.CloseElement();

                foreach (var version in ProjectVersions)
                {
                    options.OpenElement(26, "option");
                    options.AddAttribute(27, "value", version.Value);
                    // Blazor omits a boolean attribute when its value is false, so only selected
                    // items render selected.
                    options.AddAttribute(28, "selected", version.Selected);
                    // Blazor also omits null-valued attributes, so items without AccessGroups
                    // render no data-access-groups.
                    options.AddAttribute(29, "data-access-groups", version.AccessGroups);
                    options.AddContent(30, version.Text);
                    options.CloseElement();
                }
            }));
            versionField.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    public record ProjectConfigurationModel(long ProjectId, long UsedProjectVersionId, long? AccessGroupId);

    public record ProjectConfigurationFieldSetViewModel
    {
        public required List<AccessGroupSelectListItem> Projects { get; init; }
        public required List<AccessGroupSelectListItem> ProjectVersions { get; init; }
    }
}
