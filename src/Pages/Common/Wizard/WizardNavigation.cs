/*
 * Renders a wizard's navigation bar as markup whose buttons post htmx requests instead of running
 * component handlers. The left group shows Skip when the current step is optional, then Finish on
 * the last step or Next otherwise. The right group shows Back whenever the wizard is past its
 * first step. Each button posts its JSON action together with the enclosing form's fields and
 * replaces the element with id wizard-{WizardId} with the response.
 */
using Master.Pages.Common.Wizard.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Wizard;

public class WizardNavigation : ComponentBase
{
	/// <summary>
	/// Added as a valueless attribute to every element this component emits, both here and inside
	/// AddActionButton.
	/// </summary>
	private const string ScopeAttribute = "b-maout4sja1";

	[Parameter, EditorRequired] public WizardModel Model { get; set; } = default!;
	/// <summary>
	/// When true, the root div carries hx-swap-oob so that htmx can swap it out-of-band by its id
	/// from another response.
	/// </summary>
	[Parameter] public bool SwapOob { get; set; }

	#region Methods

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "id", "wizard-navigation-" + Model.WizardId);
		builder.AddAttribute(2, "class", "wizard-navigation");
		builder.AddMultipleAttributes(3, SwapAttributes);
		builder.AddAttribute(4, ScopeAttribute);

		builder.OpenElement(5, "div");
		builder.AddAttribute(6, "class", "wizard-navigation-left");
		builder.AddAttribute(7, ScopeAttribute);
		if (Model.IsCurrentStepOptional)
		{
			// Skip posts to NavigationUrl just as Next does, and only the hx-vals action tells
			// them apart.
			AddActionButton(builder, 8, "btn btn-outline-secondary me-2", Model.NavigationUrl, SkipVals, Model.SkipButtonText);
		}
		if (Model.IsLastStep)
		{
			AddActionButton(builder, 9, "btn btn-primary", Model.FinishUrl, FinishVals, Model.FinishButtonText);
		}
		else
		{
			AddActionButton(builder, 10, "btn btn-primary", Model.NavigationUrl, NextVals, Model.NextButtonText);
		}
		builder.CloseElement();

		builder.AddMarkupContent(11, "\r\n\r\n    ");

		builder.OpenElement(12, "div");
		builder.AddAttribute(13, "class", "wizard-navigation-right");
		builder.AddAttribute(14, ScopeAttribute);
		if (Model.CanGoBack)
		{
			AddActionButton(builder, 15, "btn btn-secondary", Model.NavigationUrl, PreviousVals, Model.BackButtonText);
		}
		builder.CloseElement();

		builder.CloseElement();
	}

	private void AddActionButton(RenderTreeBuilder builder, int sequence, string cssClass, string url, string vals, string text)
	{
		// The region gives each button its own sequence space, so the inner numbers can restart at
		// 0 while the outer sequence (8, 9, 10 or 15) tells the buttons apart.
		builder.OpenRegion(sequence);
		builder.OpenElement(0, "button");
		builder.AddAttribute(1, "type", "button");
		builder.AddAttribute(2, "class", cssClass);
		builder.AddAttribute(3, "hx-post", url);
		builder.AddAttribute(4, "hx-target", "#wizard-" + Model.WizardId);
		builder.AddAttribute(5, "hx-swap", "outerHTML");
		builder.AddAttribute(6, "hx-vals", vals);
		builder.AddAttribute(7, "hx-include", "closest form");
		builder.AddAttribute(8, ScopeAttribute);
		builder.AddContent(9, text);
		builder.CloseElement();
		builder.CloseRegion();
	}

	#endregion Methods

	#region Properties

	private string PreviousVals
	{
		// Yields JSON such as {"Action": "Previous"} using the enum member's name. The doubled
		// braces are literal braces in the interpolated string.
		get { return $"{{\"Action\": \"{WizardNavigationAction.Previous}\"}}"; }
	}
	private string NextVals
	{
		get { return $"{{\"Action\": \"{WizardNavigationAction.Next}\"}}"; }
	}
	private string SkipVals
	{
		get { return $"{{\"Action\": \"{WizardNavigationAction.Skip}\"}}"; }
	}
	private string FinishVals
	{
		get { return $"{{\"Action\": \"{WizardNavigationAction.Finish}\"}}"; }
	}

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
