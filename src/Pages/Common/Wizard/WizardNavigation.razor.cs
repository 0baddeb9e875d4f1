/*
 * Renders the wizard's button bar for htmx. Each button posts a JSON action in hx-vals, together
 * with the fields of the enclosing form, to the model's URLs, and the response replaces the whole
 * wizard element. Which buttons appear depends on the WizardModel's derived flags at render time,
 * so the model must already sit on its current step. The left group holds Skip and either Finish
 * or Next, and the right group holds Back. With SwapOob set, the same markup can arrive in another
 * response and replace this bar by its id.
 */
using Master.Pages.Common.Wizard.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Wizard;

public class WizardNavigation : ComponentBase
{
    /// <summary>
    /// Added without a value to every element this component renders, including each button.
    /// </summary>
    private const string ScopeAttribute = "b-fxijvw6a80";

    [Parameter][EditorRequired] public WizardModel Model { get; set; } = null!;

    [Parameter] public bool SwapOob { get; set; }

    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    /// <summary>
    /// These four build the hx-vals JSON from the enum member's name, for example {"Action":
    /// "Next"}, and unlike the step indicator's payload they carry no step indices.
    /// </summary>
    private string PreviousVals => $"{{\"Action\": \"{WizardNavigationAction.Previous}\"}}";

    private string NextVals => $"{{\"Action\": \"{WizardNavigationAction.Next}\"}}";

    private string SkipVals => $"{{\"Action\": \"{WizardNavigationAction.Skip}\"}}";

    private string FinishVals => $"{{\"Action\": \"{WizardNavigationAction.Finish}\"}}";

    /// <summary>
    /// Empty unless SwapOob is set; in that case the root gets hx-swap-oob="true" and htmx places
    /// it by its id instead of into the request's target.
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
        // Every button targets the outer wizard element, which this component does not render, so
        // that element's id must be "wizard-" plus the same WizardId.
        var wizardTarget = "#wizard-" + Model.WizardId;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "wizard-navigation-" + Model.WizardId);
        builder.AddAttribute(2, "class", "wizard-navigation");
        builder.AddMultipleAttributes(3, SwapAttributes);
        builder.AddAttribute(4, ScopeAttribute);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "wizard-navigation-left");
        builder.AddAttribute(7, ScopeAttribute);

        // Skip is rendered from IsCurrentStepOptional alone, and the model's SkipStep decides
        // whether it advances when the post arrives.
        if (Model.IsCurrentStepOptional)
        {
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "btn btn-outline-secondary me-2");
            builder.AddAttribute(11, "hx-post", Model.NavigationUrl);
            builder.AddAttribute(12, "hx-target", wizardTarget);
            builder.AddAttribute(13, "hx-swap", "outerHTML");
            builder.AddAttribute(14, "hx-vals", SkipVals);
            builder.AddAttribute(15, "hx-include", "closest form");
            builder.AddAttribute(16, ScopeAttribute);
            builder.AddContent(17, Model.SkipButtonText);
            builder.CloseElement();
        }

        // Only one of Finish or Next is rendered, and Finish posts to FinishUrl instead of
        // NavigationUrl. With three steps and CurrentStepIndex 2, IsLastStep is true and Finish
        // shows. With no steps, 0 never equals -1, so Next shows.
        if (Model.IsLastStep)
        {
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "btn btn-primary");
            builder.AddAttribute(21, "hx-post", Model.FinishUrl);
            builder.AddAttribute(22, "hx-target", wizardTarget);
            builder.AddAttribute(23, "hx-swap", "outerHTML");
            builder.AddAttribute(24, "hx-vals", FinishVals);
            builder.AddAttribute(25, "hx-include", "closest form");
            builder.AddAttribute(26, ScopeAttribute);
            builder.AddContent(27, Model.FinishButtonText);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "type", "button");
            builder.AddAttribute(30, "class", "btn btn-primary");
            builder.AddAttribute(31, "hx-post", Model.NavigationUrl);
            builder.AddAttribute(32, "hx-target", wizardTarget);
            builder.AddAttribute(33, "hx-swap", "outerHTML");
            builder.AddAttribute(34, "hx-vals", NextVals);
            builder.AddAttribute(35, "hx-include", "closest form");
            builder.AddAttribute(36, ScopeAttribute);
            builder.AddContent(37, Model.NextButtonText);
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.AddMarkupContent(38, "\n\n    ");

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "wizard-navigation-right");
        builder.AddAttribute(41, ScopeAttribute);

        // Back appears only past the first step, so at index 0 the right group is empty.
        if (Model.CanGoBack)
        {
            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "type", "button");
            builder.AddAttribute(44, "class", "btn btn-secondary");
            builder.AddAttribute(45, "hx-post", Model.NavigationUrl);
            builder.AddAttribute(46, "hx-target", wizardTarget);
            builder.AddAttribute(47, "hx-swap", "outerHTML");
            builder.AddAttribute(48, "hx-vals", PreviousVals);
            builder.AddAttribute(49, "hx-include", "closest form");
            builder.AddAttribute(50, ScopeAttribute);
            builder.AddContent(51, Model.BackButtonText);
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.CloseElement();
    }
}
