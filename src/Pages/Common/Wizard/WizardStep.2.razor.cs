using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Collections.Generic;

namespace Master.Pages.Common.Wizard
{
    public class WizardStep : ComponentBase
    {
        /// <summary>
        /// Identifikátor kroku pro JavaScript
        /// </summary>
        [Parameter]
        public string StepId { get; set; } = default!;

        /// <summary>
        /// Obsah kroku
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; } = default!;

        /// <summary>
        /// Index kroku ve wizardu
        /// </summary>
        [Parameter]
        public int StepIndex { get; set; }

        /// <summary>
        /// Je krok aktivní?
        /// </summary>
        [Parameter]
        public bool IsActive { get; set; }

        /// <summary>
        /// Je krok viditelný?
        /// </summary>
        [Parameter]
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Další atributy (např. style, title, atd.)
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A hidden step renders no element at all, instead of a hidden one. Its ChildContent
            // is not rendered and keeps no state.
            if (!IsVisible)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", StepId);
            // An inactive step gets the class with a trailing space, "wizard-step-content ".
            builder.AddAttribute(2, "class", "wizard-step-content " + (IsActive ? "active" : ""));
            // Added after id and class, so a captured id or class attribute replaces those values
            // instead of being merged. A null dictionary adds nothing.
            builder.AddMultipleAttributes(3, AdditionalAttributes);
            builder.AddContent(4, ChildContent);
            builder.CloseElement();
        }
    }
}
