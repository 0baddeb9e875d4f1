/*
 * Renders an htmx-driven fieldset for picking a work queue and, once a queue is selected, editing
 * that queue's settings. Compose turns queue DTOs into a view model and marks the chosen queue as
 * selected. BuildRenderTree always renders the queue select. It renders the numeric inputs and the
 * two checkboxes only when at least one item is selected. The fieldset posts to the update
 * endpoint when the select raises its update event, and the base class supplies the swap-mode
 * attributes.
 */
using System.Collections.Generic;
using System.Linq;
using Master.ViewModels.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Master.Pages.Common.Elements;
using Master.Services.Htmx;
using Master.Shared;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.WorkDefinitions.Components;

public class WorkDefinitionQueueFieldSet : OobSwappableComponent
{
    [Parameter]
    public bool IsRepeatable { get; set; }

    [Parameter]
    public bool CreateSession { get; set; }

    /// <summary>
    /// Rendered as the initial text of a numeric input with a lower bound of 0.
    /// </summary>
    [Parameter]
    public int WorkQueueMaxUnhandledElements { get; set; }

    /// <summary>
    /// Rendered with bounds 0 to 5000, the only field here with an upper bound.
    /// </summary>
    [Parameter]
    public int WorkQueueStartTimeout { get; set; }
    
    /// <summary>
    /// Supplies every label and the numeric placeholder by resource key.
    /// </summary>
    [Inject]
    private IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;
    
    /// <summary>
    /// Decides the layout: if it is empty or no item is selected, only the queue select is
    /// rendered.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public List<AccessGroupSelectListItem> WorkQueueSelectList { get; set; } = [];
    
    /// <summary>
    /// Each queue becomes one item whose Selected flag is set by comparing its Id with
    /// selectedQueueId. For example, with queues 5 and 7 and selectedQueueId 7, only the second
    /// item is selected. With a null selectedQueueId, no item matches, so the settings fields stay
    /// hidden. A null AccessGroupId leaves AccessGroups null.
    /// </summary>
    public static WorkDefinitionQueueFieldSetViewModel Compose(
        List<HtmxWorkQueueDto> queues,
        long? selectedQueueId,
        bool isRepeatable,
        bool createSession,
        int workQueueMaxUnhandledElements,
        int workQueueStartTimeOut)
    {
        return new WorkDefinitionQueueFieldSetViewModel()
        {
            WorkQueueSelectList = queues.Select(q => new AccessGroupSelectListItem()
            {
                Value = q.Id.ToString(),
                Text = q.Name,
                AccessGroups = q.AccessGroupId?.ToString(),
                Selected = q.Id == selectedQueueId
            }).ToList(),
            IsRepeatable = isRepeatable,
            CreateSession = createSession,
            WorkQueueMaxUnhandledElements = workQueueMaxUnhandledElements,
            WorkQueueStartTimeout = workQueueStartTimeOut
        };
    }

    /// <summary>
    /// Sequence numbers are hard-coded so the renderer can match frames between renders. They must
    /// stay unique and in source order, including those inside the child-content lambdas.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "id", "workDefinitionConfigurationFields");
        // The POST fires only on this custom event, not on ordinary input changes inside the
        // fieldset.
        builder.AddAttribute(2, "hx-trigger", "htmx-select-updated");
        builder.AddAttribute(3, "hx-post", "/WorkDefinitions/UpdateWorkDefinitionQueueFields");
        // Added after the fixed attributes, and taken from the base class.
        builder.AddMultipleAttributes(4, SwapModeAttributes);

        builder.OpenComponent<FormField>(5);
        builder.AddComponentParameter(6, "Label", (string)Localizer["WorkQueue"]);
        builder.AddComponentParameter(7, "InputId", "workQueueId");
        // The child content writes through its own builder, passed in as content, rather than
        // through the outer builder.
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<HtmxSelect<AccessGroupSelectListItem>>(9);
            content.AddComponentParameter(10, "Items", WorkQueueSelectList);
            content.AddComponentParameter(11, "SelectId", "workQueueId");
            // The form field name matches WorkQueueId in WorkDefinitionQueueConfigurationModel.
            content.AddComponentParameter(12, "SelectName", "WorkQueueId");
            content.CloseComponent();
        }));
        builder.CloseComponent();

        // This depends on the Selected flags that Compose sets. Without a chosen queue, the
        // settings are not shown at all.
        if (WorkQueueSelectList.Any(i => i.Selected))
        {
            builder.OpenComponent<FormField>(13);
            builder.AddComponentParameter(14, "Label", (string)Localizer["WorkQueueMaxUnhandledElements"]);
            builder.AddComponentParameter(15, "InputId", "workQueueMaxUnhandledElements");
            builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<NumericInput>(17);
                content.AddComponentParameter(18, "Placeholder", (string)Localizer["NumericPlaceholder"]);
                // The int is passed as text, so an unset value appears as "0".
                content.AddComponentParameter(19, "Value", WorkQueueMaxUnhandledElements.ToString());
                content.AddComponentParameter(20, "Min", "0");
                content.AddComponentParameter(21, "id", "workQueueMaxUnhandledElements");
                content.AddComponentParameter(22, "name", "WorkQueueMaxUnhandledElements");
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FormField>(23);
            builder.AddComponentParameter(24, "Label", (string)Localizer["WorkQueueStartTimeout"]);
            builder.AddComponentParameter(25, "InputId", "workQueueStartTimeout");
            builder.AddComponentParameter(26, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<NumericInput>(27);
                content.AddComponentParameter(28, "Placeholder", (string)Localizer["NumericPlaceholder"]);
                content.AddComponentParameter(29, "Value", WorkQueueStartTimeout.ToString());
                content.AddComponentParameter(30, "Min", "0");
                content.AddComponentParameter(31, "Max", "5000");
                content.AddComponentParameter(32, "id", "workQueueStartTimeout");
                content.AddComponentParameter(33, "name", "WorkQueueStartTimeout");
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FormField>(34);
            builder.AddComponentParameter(35, "Label", (string)Localizer["IsRepeatable"]);
            builder.AddComponentParameter(36, "InputId", "Task_IsRepeatable");
            builder.AddComponentParameter(37, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Checkbox>(38);
                content.AddComponentParameter(39, "Label", "");
                content.AddComponentParameter(40, "data-val", "true");
                content.AddComponentParameter(41, "id", "Task_IsRepeatable");
                content.AddComponentParameter(42, "name", "IsRepeatable");
                // An HTML checkbox submits "true" only when checked. When unchecked, the name is
                // absent from the posted form.
                content.AddComponentParameter(43, "value", "true");
                content.AddComponentParameter(44, "checked", IsRepeatable);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FormField>(45);
            builder.AddComponentParameter(46, "Label", (string)Localizer["CreateSession"]);
            builder.AddComponentParameter(47, "InputId", "Task_CreateSession");
            builder.AddComponentParameter(48, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Checkbox>(49);
                content.AddComponentParameter(50, "Label", "");
                content.AddComponentParameter(51, "data-val", "true");
                content.AddComponentParameter(52, "id", "Task_CreateSession");
                content.AddComponentParameter(53, "name", "CreateSession");
                content.AddComponentParameter(54, "value", "true");
                // Mirrors the IsRepeatable checkbox. Only the id, the name and the bound flag
                // differ.
                content.AddComponentParameter(55, "checked", CreateSession);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
    
    /// <summary>
    ///     ViewModel
    /// </summary>
    public record WorkDefinitionQueueConfigurationModel(
        long WorkQueueId,
        bool IsRepeatable,
        bool CreateSession,
        int? WorkQueueMaxUnhandledElements,
        int? WorkQueueStartTimeout,
        long? AccessGroupId);

    /// <summary>
    ///     ViewModel
    /// </summary>
    public record WorkDefinitionQueueFieldSetViewModel
    {
        /// <summary>
        /// Must be set on creation, because the render path reads the Selected flags from this
        /// list.
        /// </summary>
        public required List<AccessGroupSelectListItem> WorkQueueSelectList { get; init; }
        public required bool IsRepeatable { get; init; }
        public required bool CreateSession { get; init; }
        /// <summary>
        /// Not required, so it defaults to 0 when omitted. The same applies to
        /// WorkQueueStartTimeout.
        /// </summary>
        public int WorkQueueMaxUnhandledElements { get; init; }
        public int WorkQueueStartTimeout { get; init; }
    }
}
