/*
 * Renders a number input inside a wrapper with an optional clear button and up/down buttons, all
 * driven in the browser by inline script rather than component events. Each button walks up to the
 * nearest .numeric-input wrapper to find the input, edits its value, then dispatches a bubbling
 * input event so listeners see the change as if typed. Disabled is applied together to the input,
 * every button and the wrapper's modifier class. Value, Min, Max and Step are strings that the
 * browser interprets.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.Common.Elements
{
	#pragma warning disable 219, 168

	public partial class NumericInput : ComponentBase
	{
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			// With Disabled false the class becomes "numeric-input " with a trailing space; true
			// adds numeric-input--disabled.
			__builder.AddAttribute(1, "class", "numeric-input " + (Disabled ? "numeric-input--disabled" : ""));
			__builder.AddAttribute(2, "b-b2e2aqzse7");
			__builder.OpenElement(3, "input");
			__builder.AddAttribute(4, "type", "number");
			__builder.AddAttribute(5, "class", "numeric-input__field " + Class);
			__builder.AddAttribute(6, "value", Value);
			// A null Min, Max, Value or Placeholder leaves that attribute off, so the browser
			// applies no bound, starting value or placeholder.
			__builder.AddAttribute(7, "min", Min);
			__builder.AddAttribute(8, "max", Max);
			__builder.AddAttribute(9, "step", Step);
			__builder.AddAttribute(10, "disabled", Disabled);
			__builder.AddAttribute(11, "placeholder", Placeholder);
			// These attributes are added after the fixed ones, so an extra value, min, class or
			// similar entry replaces the one set above. The Class parameter is lost if
			// AdditionalAttributes also contains class.
			__builder.AddMultipleAttributes(12, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
			__builder.AddAttribute(13, "b-b2e2aqzse7");
			__builder.CloseElement();
			if (Clearable)
			{
				__builder.OpenElement(14, "button");
				// type="button" stops the click from submitting an enclosing form. tabindex -1
				// keeps the buttons out of the keyboard tab order.
				__builder.AddAttribute(15, "type", "button");
				__builder.AddAttribute(16, "class", "numeric-input__clear");
				// Setting value to an empty string does not fire input on its own, so the event is
				// dispatched by hand.
				__builder.AddAttribute(17, "onclick", "this.closest('.numeric-input').querySelector('input').value=''; this.closest('.numeric-input').querySelector('input').dispatchEvent(new Event('input', { bubbles: true }));");
				__builder.AddAttribute(18, "disabled", Disabled);
				__builder.AddAttribute(19, "tabindex", "-1");
				__builder.AddAttribute(20, "b-b2e2aqzse7");
				__builder.OpenElement(21, "img");
				__builder.AddAttribute(22, "src", global::Master.HtmlHelpers.FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, "/Images/close20.svg"));
				__builder.AddAttribute(23, "alt", "Clear");
				__builder.AddAttribute(24, "b-b2e2aqzse7");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.OpenElement(25, "div");
			__builder.AddAttribute(26, "class", "numeric-input__controls");
			__builder.AddAttribute(27, "b-b2e2aqzse7");
			__builder.OpenElement(28, "button");
			__builder.AddAttribute(29, "type", "button");
			__builder.AddAttribute(30, "class", "numeric-input__btn numeric-input__btn--up");
			// stepUp applies Step and the Max bound. For example, with Value 1, Step 0.5 and Max
			// 2, two clicks give 1.5 and then 2, and further clicks leave it at 2.
			__builder.AddAttribute(31, "onclick", "this.closest('.numeric-input').querySelector('input').stepUp(); this.closest('.numeric-input').querySelector('input').dispatchEvent(new Event('input', { bubbles: true }));");
			__builder.AddAttribute(32, "disabled", Disabled);
			__builder.AddAttribute(33, "tabindex", "-1");
			__builder.AddAttribute(34, "b-b2e2aqzse7");
			__builder.OpenElement(35, "img");
			// Icon paths go through AddAutoVersion with the injected FileVersionProvider. The step
			// icons have empty alt text, while the clear icon is labelled Clear.
			__builder.AddAttribute(36, "src", global::Master.HtmlHelpers.FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, "/Images/WorkDefinitions/Step Up.svg"));
			__builder.AddAttribute(37, "alt");
			__builder.AddAttribute(38, "b-b2e2aqzse7");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(39, "\n        ");
			__builder.OpenElement(40, "button");
			__builder.AddAttribute(41, "type", "button");
			__builder.AddAttribute(42, "class", "numeric-input__btn numeric-input__btn--down");
			__builder.AddAttribute(43, "onclick", "this.closest('.numeric-input').querySelector('input').stepDown(); this.closest('.numeric-input').querySelector('input').dispatchEvent(new Event('input', { bubbles: true }));");
			__builder.AddAttribute(44, "disabled", Disabled);
			__builder.AddAttribute(45, "tabindex", "-1");
			__builder.AddAttribute(46, "b-b2e2aqzse7");
			__builder.OpenElement(47, "img");
			__builder.AddAttribute(48, "src", global::Master.HtmlHelpers.FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, "/Images/WorkDefinitions/Step down.svg"));
			__builder.AddAttribute(49, "alt");
			__builder.AddAttribute(50, "b-b2e2aqzse7");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
		}
		#pragma warning restore 219, 168
		[global::Microsoft.AspNetCore.Components.InjectAttribute] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] public string Step { get; set; } = "1";
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] public string Value { get; set; }
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] public string Min { get; set; }
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] public string Max { get; set; }
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] public string Placeholder { get; set; }
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] public bool Disabled { get; set; }
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] public bool Clearable { get; set; }
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] public string Class { get; set; }
		[global::Microsoft.AspNetCore.Components.ParameterAttribute(CaptureUnmatchedValues = true)] public Dictionary<string, object> AdditionalAttributes { get; set; }
	}
}
