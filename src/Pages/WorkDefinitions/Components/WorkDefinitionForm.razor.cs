/*
 * Renders the edit form for a work definition as a hand-built render tree rather than Razor
 * markup. BuildRenderTree opens one wrapping div and emits three hidden inputs holding the model's
 * id and project identifiers. It then adds a series of section components, each holding either a
 * labelled input or a nested fieldset component fed from the model's select lists and values.
 * Labels come from the shared string localizer at render time. The code only reads Model and never
 * writes back to it.
 */
using Master.Pages.Common.Elements;
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.WorkDefinitions.Components;

/// <summary>
/// BuildRenderTree rebuilds the whole tree from Model on every render, so changes to Model show
/// only after Blazor renders this component again.
/// </summary>
public class WorkDefinitionForm : ComponentBase
{
    /// <summary>
    /// Handed to ParametersTable below as ParametersFormName; being a public const lets other code
    /// use the same string at compile time.
    /// </summary>
    public const string FormName = "WorkDefinitionParams";

    /// <summary>
    /// EditorRequired only makes the Razor compiler warn when a parent omits it; with default!, a
    /// missing Model throws NullReferenceException at the first property read in BuildRenderTree.
    /// </summary>
    [Parameter, EditorRequired] public WorkDefinitionViewModel Model { get; set; } = default!;

    [Inject] private IStringLocalizer<Shared.SharedResource> Localizer { get; set; } = default!;
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed literals rising through the method; Blazor's diff matches frames
    /// by them, so they must stay literal and keep their order when the layout is edited.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-form pb-3");

        // The three hidden inputs carry an id but no name attribute, so a browser form post does
        // not submit them; they are reachable only by id in the rendered page.
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "hidden");
        builder.AddAttribute(4, "id", "workDefinitionId");
        // The (object?) cast picks the object overload of AddAttribute; when the value is null, no
        // attribute is added, so the input renders without a value attribute at all.
        builder.AddAttribute(5, "value", (object?)Model.Id);
        builder.CloseElement();

        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "type", "hidden");
        builder.AddAttribute(8, "id", "usedProjectId");
        builder.AddAttribute(9, "value", (object?)Model.ProjectId);
        builder.CloseElement();

        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "type", "hidden");
        builder.AddAttribute(12, "id", "usedProjectVersionId");
        builder.AddAttribute(13, "value", (object?)Model.UsedProjectVersionId);
        builder.CloseElement();

        // Each section gets its contents as a ChildContent RenderFragment lambda that runs when
        // that child renders, so Model is read at that point rather than while this method runs.
        builder.OpenComponent<FormSectionSlim>(14);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(sectionBuilder =>
        {
            sectionBuilder.OpenComponent<FormField>(16);
            // Localizer lookups happen on every render, so the labels follow the current culture
            // of the rendering request.
            sectionBuilder.AddComponentParameter(17, "Label", Localizer["Name"].Value);
            sectionBuilder.AddComponentParameter(18, "InputId", "name");
            sectionBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<TextInput>(20);
                fieldBuilder.AddComponentParameter(21, "name", "Name");
                fieldBuilder.AddComponentParameter(22, "id", "name");
                fieldBuilder.AddComponentParameter(23, "value", Model.Name);
                fieldBuilder.CloseComponent();
            }));
            sectionBuilder.CloseComponent();

            sectionBuilder.OpenComponent<FormField>(24);
            sectionBuilder.AddComponentParameter(25, "Label", Localizer["Description"].Value);
            sectionBuilder.AddComponentParameter(26, "InputId", "description");
            sectionBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<TextInput>(28);
                fieldBuilder.AddComponentParameter(29, "name", "Description");
                fieldBuilder.AddComponentParameter(30, "id", "description");
                fieldBuilder.AddComponentParameter(31, "value", Model.Description);
                fieldBuilder.AddComponentParameter(32, "Multiline", true);
                fieldBuilder.CloseComponent();
            }));
            sectionBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FormSectionSlim>(33);
        builder.AddAttribute(34, "ChildContent", (RenderFragment)(sectionBuilder =>
        {
            sectionBuilder.OpenComponent<AccessGroupsConfigurationFieldset>(35);
            sectionBuilder.AddComponentParameter(36, "AccessGroupsList", Model.AccessGroupsList);
            sectionBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FormSectionSlim>(37);
        builder.AddAttribute(38, "ChildContent", (RenderFragment)(sectionBuilder =>
        {
            sectionBuilder.OpenComponent<AgentGroupsConfigurationFieldset>(39);
            sectionBuilder.AddComponentParameter(40, "AgentGroupsSelectList", Model.AgentGroupsSelectList);
            sectionBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FormSectionSlim>(41);
        builder.AddAttribute(42, "ChildContent", (RenderFragment)(sectionBuilder =>
        {
            sectionBuilder.OpenComponent<ProjectConfigurationFieldSet>(43);
            sectionBuilder.AddComponentParameter(44, "Projects", Model.ProjectsSelectList);
            sectionBuilder.AddComponentParameter(45, "ProjectVersions", Model.ProjectVersionsSelectList);
            sectionBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FormSectionSlim>(46);
        builder.AddAttribute(47, "ChildContent", (RenderFragment)(sectionBuilder =>
        {
            sectionBuilder.OpenComponent<FormField>(48);
            sectionBuilder.AddComponentParameter(49, "Label", Localizer["ExecutionTimeout"].Value);
            sectionBuilder.AddComponentParameter(50, "InputId", "executionTimeout");
            sectionBuilder.AddAttribute(51, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<NumericInput>(52);
                fieldBuilder.AddComponentParameter(53, "Placeholder", Localizer["NumericPlaceholder"].Value);
                // The bounds are passed as strings, matching how NumericInput's Min and Max
                // parameters are supplied here.
                fieldBuilder.AddComponentParameter(54, "Min", "0");
                fieldBuilder.AddComponentParameter(55, "Max", "86400");
                // A null ExecutionTimeout passes null rather than "0", so an unset timeout is not
                // shown as zero, unlike the queue numbers further down.
                fieldBuilder.AddComponentParameter(56, "Value", Model.ExecutionTimeout?.ToString());
                fieldBuilder.AddComponentParameter(57, "id", "executionTimeout");
                fieldBuilder.AddComponentParameter(58, "name", "ExecutionTimeout");
                fieldBuilder.CloseComponent();
            }));
            sectionBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FormSectionSlim>(59);
        builder.AddAttribute(60, "ChildContent", (RenderFragment)(sectionBuilder =>
        {
            sectionBuilder.OpenComponent<FormField>(61);
            sectionBuilder.AddComponentParameter(62, "Label", Localizer["LoggingMode"].Value);
            sectionBuilder.AddComponentParameter(63, "InputId", "loggingMode");
            sectionBuilder.AddAttribute(64, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<Select>(65);
                fieldBuilder.AddComponentParameter(66, "id", "loggingMode");
                fieldBuilder.AddComponentParameter(67, "name", "LoggingMode");
                fieldBuilder.AddAttribute(68, "ChildContent", (RenderFragment)(selectBuilder =>
                {
                    // Every option reuses sequence numbers 69 to 72; Blazor expects loop bodies
                    // this way and aligns the repeated frames by position. An empty LoggingMods
                    // renders a Select with no options.
                    foreach (var o in Model.LoggingMods)
                    {
                        selectBuilder.OpenElement(69, "option");
                        selectBuilder.AddAttribute(70, "value", o.Value);
                        // A bool attribute value renders selected when true and omits it when
                        // false, so only options whose Selected flag is set come out preselected.
                        selectBuilder.AddAttribute(71, "selected", o.Selected);
                        selectBuilder.AddContent(72, o.Text);
                        selectBuilder.CloseElement();
                    }
                }));
                fieldBuilder.CloseComponent();
            }));
            sectionBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FormSectionSlim>(73);
        builder.AddAttribute(74, "ChildContent", (RenderFragment)(sectionBuilder =>
        {
            sectionBuilder.OpenComponent<WorkDefinitionQueueFieldSet>(75);
            sectionBuilder.AddComponentParameter(76, "WorkQueueSelectList", Model.WorkQueueSelectList);
            sectionBuilder.AddComponentParameter(77, "IsRepeatable", Model.IsRepeatable);
            sectionBuilder.AddComponentParameter(78, "CreateSession", Model.CreateSession);
            // GetValueOrDefault turns null into 0 for both queue numbers, so the fieldset cannot
            // tell an unset value from an explicit 0.
            sectionBuilder.AddComponentParameter(79, "WorkQueueMaxUnhandledElements", Model.WorkQueueMaxUnhandledElements.GetValueOrDefault());
            sectionBuilder.AddComponentParameter(80, "WorkQueueStartTimeout", Model.WorkQueueStartTimeout.GetValueOrDefault());
            sectionBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        // The parameters table is the one block placed in FormSection rather than FormSectionSlim.
        builder.OpenComponent<FormSection>(81);
        builder.AddAttribute(82, "ChildContent", (RenderFragment)(sectionBuilder =>
        {
            sectionBuilder.OpenComponent<ParametersTable>(83);
            sectionBuilder.AddComponentParameter(84, "RpaParameterSelectList", Model.RpaParameterSelectList);
            sectionBuilder.AddComponentParameter(85, "ParamsList", Model.WorkDefinitionParams);
            // The controller name and both Allow flags are fixed literals, so this form always
            // enables project parameter loading and RPA parameters regardless of Model.
            sectionBuilder.AddComponentParameter(86, "ControllerName", "WorkDefinitions");
            sectionBuilder.AddComponentParameter(87, "AllowProjectParametersLoading", true);
            sectionBuilder.AddComponentParameter(88, "AllowRpaParameters", true);
            sectionBuilder.AddComponentParameter(89, "ParametersFormName", FormName);
            sectionBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        // Closes the div opened at the top; each Open call must be matched by its Close in reverse
        // order, or the frames after it nest under the wrong parent.
        builder.CloseElement();
    }
}
