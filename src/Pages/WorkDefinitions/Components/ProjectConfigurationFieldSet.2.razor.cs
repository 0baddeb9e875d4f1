/*
 * Renders an htmx fieldset holding a project select and a project version select. When an
 * htmx-select-updated event reaches the fieldset, it posts to
 * /WorkDefinitions/UpdateProjectInfoFields. Compose turns project and version DTOs into select
 * items and marks the current choices, building the same two lists this component takes as its
 * Projects and ProjectVersions parameters. BuildRenderTree wraps each select in a FormField
 * through render fragment methods, and the version select always begins with an empty-valued
 * option.
 */
using Master.Pages.Common.Elements;
using Master.Services.Htmx;
using Master.Shared;
using Master.ViewModels.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.WorkDefinitions.Components;

public class ProjectConfigurationFieldSet : OobSwappableComponent
{
    /// <summary>
    /// The first two property names match the select names ProjectId and UsedProjectVersionId that
    /// the fieldset submits.
    /// </summary>
    public record ProjectConfigurationModel(
        long ProjectId,
        long UsedProjectVersionId,
        long? AccessGroupId);

    public record ProjectConfigurationFieldSetViewModel
    {
        public required List<AccessGroupSelectListItem> Projects { get; init; }
        public required List<AccessGroupSelectListItem> ProjectVersions { get; init; }
    }

    [Inject]
    private IStringLocalizer<SharedResource> Localizer { get; set; } = default!;

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = default!;

    [Parameter]
    public List<AccessGroupSelectListItem> Projects { get; set; } = new List<AccessGroupSelectListItem>();

    [Parameter]
    public List<AccessGroupSelectListItem> ProjectVersions { get; set; } = new List<AccessGroupSelectListItem>();

    /// <summary>
    /// An item is marked Selected only when its Id equals the given id and that id is not null. For
    /// example, selectedProjectId 7 marks only the project with Id 7, and null marks none. Version
    /// items get no AccessGroups.
    /// </summary>
    public static ProjectConfigurationFieldSetViewModel Compose(
    List<HtmxProjectDto> projects,
    List<HtmxProjectVersionDto> versions,
    long? selectedProjectId,
    long? selectedVersionId)
    {
        return new ProjectConfigurationFieldSetViewModel
        {
            Projects = projects.Select(p => new AccessGroupSelectListItem()
            {
                Value = p.Id.ToString(),
                Text = p.Name,
                AccessGroups = p.AccessGroupId?.ToString(),
                Selected = p.Id == selectedProjectId && selectedProjectId.HasValue
            }).ToList(),

            ProjectVersions = versions.Select(v => new AccessGroupSelectListItem
            {
                Value = v.Id.ToString(),
                Text = v.Version,
                Selected = v.Id == selectedVersionId && selectedVersionId.HasValue
            }).ToList()
        };
    }

    /// <summary>
    /// Sequence numbers are hard-coded and continue across the fragment methods (9–12 and 18–30),
    /// so each one is unique within the component. Keep them unique and stable when editing so
    /// render diffing matches frames correctly.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "id", "projectConfigurationFields");
        builder.AddAttribute(2, "hx-trigger", "htmx-select-updated");
        builder.AddAttribute(3, "hx-post", "/WorkDefinitions/UpdateProjectInfoFields");
        builder.AddMultipleAttributes(4, SwapModeAttributes);

        builder.OpenComponent<FormField>(5);
        builder.AddComponentParameter(6, "Label", Localizer["Project"].Value);
        builder.AddComponentParameter(7, "InputId", "projectId");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderProjectSelect);
        builder.CloseComponent();

        // This is only whitespace between the two form fields.
        builder.AddMarkupContent(13, "\n\n    ");

        builder.OpenComponent<FormField>(14);
        builder.AddComponentParameter(15, "Label", Localizer["UsedProjectVersionId"].Value);
        builder.AddComponentParameter(16, "InputId", "usedProjectVersionId");
        builder.AddAttribute(17, "ChildContent", (RenderFragment)RenderVersionSelect);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderProjectSelect(RenderTreeBuilder builder)
    {
        builder.OpenComponent<HtmxSelect<AccessGroupSelectListItem>>(9);
        builder.AddComponentParameter(10, "SelectId", "projectId");
        // The Projects parameter is handed to the select as is. Which item starts selected depends
        // on the Selected flags that Compose set.
        builder.AddComponentParameter(11, "Items", Projects);
        builder.AddComponentParameter(12, "SelectName", "ProjectId");
        builder.CloseComponent();
    }

    private void RenderVersionSelect(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Select>(18);
        builder.AddComponentParameter(19, "id", "usedProjectVersionId");
        builder.AddComponentParameter(20, "name", "UsedProjectVersionId");
        builder.AddAttribute(21, "ChildContent", (RenderFragment)RenderVersionOptions);
        builder.CloseComponent();
    }

    /// <summary>
    /// The blank option with an empty value stands for the actual version. It is selected when no
    /// version item is Selected, including when ProjectVersions is empty, because All returns true
    /// for an empty list.
    /// </summary>
    private void RenderVersionOptions(RenderTreeBuilder builder)
    {
        builder.OpenElement(22, "option");
        builder.AddAttribute(23, "value");
        builder.AddAttribute(24, "selected", ProjectVersions.All(pv => !pv.Selected));
        builder.AddContent(25, Localizer["ActualVersion_text"].Value);
        builder.CloseElement();

        // Each version becomes an option that carries its value, its selected flag and its access
        // groups as a data attribute.
        foreach (var version in ProjectVersions)
        {
            builder.OpenElement(26, "option");
            builder.AddAttribute(27, "value", version.Value);
            builder.AddAttribute(28, "selected", version.Selected);
            builder.AddAttribute(29, "data-access-groups", version.AccessGroups);
            builder.AddContent(30, version.Text);
            builder.CloseElement();
        }
    }
}
