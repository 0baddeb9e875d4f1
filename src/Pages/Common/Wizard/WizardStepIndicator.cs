/*
 * Renders the wizard's step list, with one item per step holding a marker, a title, an optional
 * description and a decorator. Item classes come from WizardModel.GetStepIndicatorClass. Clickable
 * items get htmx attributes that post a GoToStep action with the current and target indices and
 * replace the wizard container with the response. The clickability test uses the same condition
 * that GetStepIndicatorClass uses for its clickable class, so the posting behaviour and that class
 * agree.
 */
using Master.Pages.Common.Wizard.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Wizard;

public class WizardStepIndicator : ComponentBase
{
	private const string ScopeAttribute = "b-prndq4a4vs";

	[Parameter, EditorRequired] public WizardModel Model { get; set; } = default!;
	[Parameter] public bool SwapOob { get; set; }
	#region Methods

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
		foreach (WizardStepModel step in Model.Steps)
		{
			string stepClass = Model.GetStepIndicatorClass(step);
			// With navigation allowed and current index 2, steps 0 to 2 are clickable, and step 3
			// is clickable only if it is flagged completed.
			bool isClickable = Model.AllowStepNavigation && (step.IsCompleted || step.Index <= Model.CurrentStepIndex);
			// Clickable and plain items use different outer sequence numbers, so the two element
			// shapes never share a sequence slot.
			AddStepItem(builder, isClickable ? 8 : 9, step, stepClass, isClickable);
		}
		builder.CloseElement();

		builder.CloseElement();
	}

	private void AddStepItem(RenderTreeBuilder builder, int sequence, WizardStepModel step, string stepClass, bool isClickable)
	{
		builder.OpenRegion(sequence);
		builder.OpenElement(0, "li");
		builder.AddAttribute(1, "class", "wizard-step-item " + stepClass);
		if (isClickable)
		{
			builder.AddAttribute(2, "hx-post", Model.NavigationUrl);
			builder.AddAttribute(3, "hx-target", "#wizard-" + Model.WizardId);
			builder.AddAttribute(4, "hx-swap", "outerHTML");
			// Sends the index at render time along with the target, for example {"Action":
			// "GoToStep", "CurrentStepIndex": 2, "TargetStepIndex": 0}.
			builder.AddAttribute(5, "hx-vals", GetGoToStepVals(Model.CurrentStepIndex, step.Index));
			builder.AddAttribute(6, "hx-include", "closest form");
		}
		builder.AddAttribute(7, ScopeAttribute);

		builder.OpenElement(8, "div");
		builder.AddAttribute(9, "class", "wizard-step-marker");
		builder.AddAttribute(10, ScopeAttribute);
		// The marker is a nested RenderFragment, so its sequence numbers start again at 0 in their
		// own scope.
		builder.AddContent(11, RenderStepMarker(step));
		builder.CloseElement();

		builder.AddMarkupContent(12, "\r\n                    ");

		builder.OpenElement(13, "div");
		builder.AddAttribute(14, "class", "wizard-step-info");
		builder.AddAttribute(15, ScopeAttribute);
		builder.OpenElement(16, "span");
		builder.AddAttribute(17, "class", "wizard-step-title");
		builder.AddAttribute(18, ScopeAttribute);
		builder.AddContent(19, step.Title);
		builder.CloseElement();
		if (!string.IsNullOrEmpty(step.Description))
		{
			builder.OpenElement(20, "span");
			builder.AddAttribute(21, "class", "wizard-step-description");
			builder.AddAttribute(22, ScopeAttribute);
			builder.AddContent(23, step.Description);
			builder.CloseElement();
		}
		builder.CloseElement();

		// This is raw markup, so the scope attribute is written into the string by hand instead of
		// through AddAttribute.
		builder.AddMarkupContent(24, "\r\n\t\t\t\t\t<div class=\"wizard-step-decorator\" " + ScopeAttribute + "></div>");
		builder.CloseElement();
		builder.CloseRegion();
	}

	private RenderFragment RenderStepMarker(WizardStepModel step)
	{
		return __builder =>
		{
			// An icon class takes precedence. Without one, the marker shows the one-based step
			// number (Index 0 displays 1), and completed and pending steps produce the same span
			// apart from their sequence numbers.
			if (!string.IsNullOrEmpty(step.IconClass))
			{
				__builder.OpenElement(0, "i");
				__builder.AddAttribute(1, "class", step.IconClass);
				__builder.AddAttribute(2, ScopeAttribute);
				__builder.CloseElement();
			}
			else if (step.IsCompleted)
			{
				__builder.OpenElement(3, "span");
				__builder.AddAttribute(4, ScopeAttribute);
				__builder.AddContent(5, step.Index + 1);
				__builder.CloseElement();
			}
			else
			{
				__builder.OpenElement(6, "span");
				__builder.AddAttribute(7, ScopeAttribute);
				__builder.AddContent(8, step.Index + 1);
				__builder.CloseElement();
			}
		};
	}

	private string GetGoToStepVals(int currentStepIndex, int targetStepIndex)
	{
		return $"{{\"Action\": \"{WizardNavigationAction.GoToStep}\", \"CurrentStepIndex\": {currentStepIndex}, \"TargetStepIndex\": {targetStepIndex}}}";
	}

	#endregion Methods

	#region Properties

	[Inject] private IFileVersionProvider FileVersionProvider { get; set; } = default!;

	private Dictionary<string, object> SwapAttributes
	{
		get
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			if (SwapOob)
			{
				result.Add("hx-swap-oob", "true");
			}
			return result;
		}
	}

	#endregion Properties
}
