/*
 * Renders a wizard wrapper div from a WizardModel: hidden inputs carrying the wizard id and
 * current step index, an optional step indicator, an optional validation alert, the child steps
 * inside a content div, and optional navigation. The same model is passed to WizardStepIndicator
 * and WizardNavigation, and its flags decide which of those parts appear.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Pages.Common.Wizard.Models;
using System.Collections.Generic;

namespace Master.Pages.Common.Wizard
{
    public class Wizard : ComponentBase
    {
        /// <summary>
        /// Scope attribute name for scoped CSS; the alert icon markup repeats it literally.
        /// </summary>
        private const string CssScope = "b-rmndvqjprl";

        /// <summary>
        /// Model wizardu
        /// </summary>
        [Parameter, EditorRequired]
        public WizardModel Model { get; set; } = default!;

        /// <summary>
        /// Obsah wizardu (WizardSteps)
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; } = default!;

        /// <summary>
        /// Další atributy
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Ids derive from WizardId: for "a" this gives "wizard-a" here and "wizard-content-a"
            // on the content div. A null Model throws at this point.
            builder.AddAttribute(1, "id", "wizard-" + Model.WizardId);
            // A null or empty CssClass leaves the class as "wizard " with a trailing space.
            builder.AddAttribute(2, "class", "wizard " + Model.CssClass);
            // These are added after id and class, and Blazor keeps the last duplicate, so an id or
            // class in AdditionalAttributes replaces the ones above.
            builder.AddMultipleAttributes(3, AdditionalAttributes);
            builder.AddAttribute(4, CssScope);

            // Each AddHiddenInput call uses five sequence numbers (5–9, then 11–15), which is why
            // the following calls start at 10 and 16.
            AddHiddenInput(builder, 5, "WizardId", Model.WizardId);
            builder.AddMarkupContent(10, "\n    ");
            AddHiddenInput(builder, 11, "CurrentStepIndex", Model.CurrentStepIndex);

            if (Model.ShowStepIndicator)
            {
                builder.OpenComponent<WizardStepIndicator>(16);
                builder.AddComponentParameter(17, "Model", Model);
                builder.CloseComponent();
            }

            // The alert appears only for a non-empty message; AddContent HTML-encodes the message
            // text.
            if (!string.IsNullOrEmpty(Model.ValidationError))
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "wizard-validation-error alert alert-danger");
                builder.AddAttribute(20, "role", "alert");
                builder.AddAttribute(21, CssScope);
                builder.AddMarkupContent(22, "<i class=\"bi bi-exclamation-triangle-fill me-2\" b-rmndvqjprl></i>\n            ");
                builder.AddContent(23, Model.ValidationError);
                builder.CloseElement();
            }

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "id", "wizard-content-" + Model.WizardId);
            builder.AddAttribute(26, "class", "wizard-content");
            builder.AddAttribute(27, CssScope);
            // Steps passed as ChildContent render inside the content div, between the alert and
            // the navigation.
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

        private static void AddHiddenInput(RenderTreeBuilder builder, int sequence, string name, object value)
        {
            builder.OpenElement(sequence, "input");
            builder.AddAttribute(sequence + 1, "type", "hidden");
            builder.AddAttribute(sequence + 2, "name", name);
            builder.AddAttribute(sequence + 3, "value", value);
            builder.AddAttribute(sequence + 4, CssScope);
            builder.CloseElement();
        }
    }
}
