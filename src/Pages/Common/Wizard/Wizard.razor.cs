/*
 * Renders the outer wizard frame from a WizardModel. Two hidden inputs carry the wizard id and the
 * current step index. Then come an optional step indicator, an optional validation alert, the
 * caller's step content and optional navigation. The indicator and navigation components receive
 * the same model instance.
 */
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Pages.Common.Wizard.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Master.Pages.Common.Wizard;

public class Wizard : ComponentBase
{
    private const string CssScope = "b-0illwzf9oo";

    /// <summary>
    /// Required. It is dereferenced on every render, so a null model throws.
    /// </summary>
    [Parameter, EditorRequired] public WizardModel Model { get; set; } = default!;
    [Parameter] public RenderFragment? ChildContent { get; set; }
    /// <summary>
    /// Collects any attributes that don't match a parameter and splats them onto the root div.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "wizard-" + Model.WizardId);
        // A null CssClass concatenates as an empty string, so the class becomes "wizard " with a
        // trailing space.
        builder.AddAttribute(2, "class", "wizard " + Model.CssClass);
        // The splat comes after id and class, and with Blazor's attribute splatting the later
        // value wins. A "class" in AdditionalAttributes therefore replaces the wizard class, not
        // adding to it.
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddAttribute(4, CssScope);

        // Named hidden fields, so an enclosing form submission includes the wizard id and step
        // index.
        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "type", "hidden");
        builder.AddAttribute(7, "name", "WizardId");
        builder.AddAttribute(8, "value", Model.WizardId);
        builder.AddAttribute(9, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n    ");
        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "type", "hidden");
        builder.AddAttribute(13, "name", "CurrentStepIndex");
        builder.AddAttribute(14, "value", Model.CurrentStepIndex);
        builder.AddAttribute(15, CssScope);
        builder.CloseElement();

        if (Model.ShowStepIndicator)
        {
            builder.OpenComponent<WizardStepIndicator>(16);
            builder.AddComponentParameter(17, "Model", Model);
            builder.CloseComponent();
        }

        // The alert is shown only for a non-empty message. Both null and "" skip it.
        if (!string.IsNullOrEmpty(Model.ValidationError))
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "wizard-validation-error alert alert-danger");
            builder.AddAttribute(20, "role", "alert");
            builder.AddAttribute(21, CssScope);
            builder.AddMarkupContent(22, "<i class=\"bi bi-exclamation-triangle-fill me-2\" b-0illwzf9oo></i>\r\n            ");
            builder.AddContent(23, Model.ValidationError);
            builder.CloseElement();
        }

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "id", "wizard-content-" + Model.WizardId);
        builder.AddAttribute(26, "class", "wizard-content");
        builder.AddAttribute(27, CssScope);
        // The caller's steps render inside a content div whose id is derived from the wizard id.
        builder.AddContent(28, ChildContent);
        builder.CloseElement();

        if (Model.ShowNavigationButtons)
        {
            builder.OpenComponent<WizardNavigation>(29);
            builder.AddComponentParameter(30, "Model", Model);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
