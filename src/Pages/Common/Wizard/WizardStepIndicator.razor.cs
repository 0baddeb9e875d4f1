/*
 * Renders the wizard's step list as an htmx indicator with one list item per step. Each item is
 * styled by the model's GetStepIndicatorClass and, when reachable, posts a GoToStep action with
 * the current and target indices. The response replaces the whole wizard element, so the list is
 * redrawn from the model's flags each time. Each item shows a marker (an icon or a 1-based
 * number), the title, an optional description and a fixed decorator element, and SwapOob lets the
 * list arrive out of band.
 */
using Master.Pages.Common.Wizard.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Wizard;

public class WizardStepIndicator : ComponentBase
{
    /// <summary>
    /// Added without a value to every element here, and the decorator literal below repeats the
    /// same name by hand, so both must change together.
    /// </summary>
    private const string ScopeAttribute = "b-svryos1riz";

    [Parameter][EditorRequired] public WizardModel Model { get; set; } = null!;

    [Parameter] public bool SwapOob { get; set; }

    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    /// <summary>
    /// Adds hx-swap-oob="true" only when SwapOob is set; otherwise the dictionary is empty and the
    /// root gets no extra attribute.
    /// </summary>
    private Dictionary<string, object> SwapAttributes
    {
        get
        {
            var dict = new Dictionary<string, object>();
            if (SwapOob)
            {
                dict.Add("hx-swap-oob", "true");
            }

            return dict;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "wizard-indicator-" + Model.WizardId);
        builder.AddAttribute(2, "class", "wizard-steps-indicator");
        builder.AddMultipleAttributes(3, SwapAttributes);
        builder.AddAttribute(4, ScopeAttribute);

        builder.OpenElement(5, "ul");
        builder.AddAttribute(6, "class", "wizard-steps-list");
        builder.AddAttribute(7, ScopeAttribute);

        // Sequence numbers inside the loop are fixed per call site, not per iteration, which is
        // the form Blazor's diffing expects for repeated content.
        foreach (var step in Model.Steps)
        {
            var stepClass = Model.GetStepIndicatorClass(step);
            // Repeats the rule that adds the "clickable" class, so the class and the hx attributes
            // stay in agreement only while the two rules match. After UpdateStepStates,
            // IsCompleted holds only below the current index: with CurrentStepIndex 1 of three
            // steps, items 0 and 1 post and item 2 does not. With AllowStepNavigation false, no
            // item is clickable.
            var isClickable = Model.AllowStepNavigation && (step.IsCompleted || (step.Index <= Model.CurrentStepIndex));

            builder.OpenElement(8, "li");
            builder.AddAttribute(9, "class", "wizard-step-item " + stepClass);

            if (isClickable)
            {
                builder.AddAttribute(10, "hx-post", Model.NavigationUrl);
                builder.AddAttribute(11, "hx-target", "#wizard-" + Model.WizardId);
                builder.AddAttribute(12, "hx-swap", "outerHTML");
                builder.AddAttribute(13, "hx-vals", GetGoToStepVals(Model.CurrentStepIndex, step.Index));
                builder.AddAttribute(14, "hx-include", "closest form");
            }

            builder.AddAttribute(15, ScopeAttribute);

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "wizard-step-marker");
            builder.AddAttribute(18, ScopeAttribute);
            builder.AddContent(19, RenderStepMarker(step));
            builder.CloseElement();

            builder.AddMarkupContent(20, "\n                    ");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "wizard-step-info");
            builder.AddAttribute(23, ScopeAttribute);

            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "wizard-step-title");
            builder.AddAttribute(26, ScopeAttribute);
            builder.AddContent(27, step.Title);
            builder.CloseElement();

            if (!string.IsNullOrEmpty(step.Description))
            {
                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", "wizard-step-description");
                builder.AddAttribute(30, ScopeAttribute);
                builder.AddContent(31, step.Description);
                builder.CloseElement();
            }

            builder.CloseElement();

            // Raw markup does not receive ScopeAttribute, so the attribute name is written into
            // the literal directly.
            builder.AddMarkupContent(32, "\n\t\t\t\t\t<div class=\"wizard-step-decorator\" b-svryos1riz></div>");

            builder.CloseElement();
        }

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// An icon class takes precedence; otherwise the marker is Index + 1, so index 0 shows 1, and
    /// completed and pending steps render the same span.
    /// </summary>
    private RenderFragment RenderStepMarker(WizardStepModel step)
    {
        return builder =>
                   {
                       if (!string.IsNullOrEmpty(step.IconClass))
                       {
                           builder.OpenElement(0, "i");
                           builder.AddAttribute(1, "class", step.IconClass);
                           builder.AddAttribute(2, ScopeAttribute);
                           builder.CloseElement();
                       }
                       else if (step.IsCompleted)
                       {
                           builder.OpenElement(0, "span");
                           builder.AddAttribute(1, ScopeAttribute);
                           builder.AddContent(2, step.Index + 1);
                           builder.CloseElement();
                       }
                       else
                       {
                           builder.OpenElement(0, "span");
                           builder.AddAttribute(1, ScopeAttribute);
                           builder.AddContent(2, step.Index + 1);
                           builder.CloseElement();
                       }
                   };
    }

    /// <summary>
    /// Uses the property names of WizardNavigationRequest: current 2 and target 0 give {"Action":
    /// "GoToStep", "CurrentStepIndex": 2, "TargetStepIndex": 0}. The model's GoToStep still refuses
    /// a forward target that is not completed.
    /// </summary>
    private string GetGoToStepVals(int currentStepIndex, int targetStepIndex)
    {
        return $"{{\"Action\": \"{WizardNavigationAction.GoToStep}\", \"CurrentStepIndex\": {currentStepIndex}, \"TargetStepIndex\": {targetStepIndex}}}";
    }
}
