/*
 * Renders one wizard step as a div holding the caller's content. It renders nothing at all when
 * hidden, and adds an "active" class when it is the current step.
 */
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Master.Pages.Common.Wizard;

public class WizardStep : ComponentBase
{
    [Parameter] public string StepId { get; set; } = string.Empty;
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public int StepIndex { get; set; }
    [Parameter] public bool IsActive { get; set; }
    [Parameter] public bool IsVisible { get; set; } = true;
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A hidden step emits no element at all, so its content is not in the markup.
        if (!IsVisible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", StepId);
        // An inactive step gets the class "wizard-step-content " with a trailing space; an active
        // step gets "wizard-step-content active".
        builder.AddAttribute(2, "class", "wizard-step-content " + (IsActive ? "active" : ""));
        // Splatted after id and class, so matching keys in AdditionalAttributes override them.
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
