/*
 * Renders a label that wraps a native checkbox input followed by a span holding the Label text, so
 * clicking the text toggles the box. Unmatched parameters go onto the input, not the label.
 * CssClass only extends the label's class list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.Common.Elements
{
	#pragma warning disable 219, 168

	public partial class Checkbox: ComponentBase
	{
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "label");
			// CssClass is appended after a space, so with the default empty value the class is
			// "checkbox " with a trailing space.
			__builder.AddAttribute(1, "class", "checkbox " + CssClass);
			__builder.AddAttribute(2, "b-w3wg1z1xap");
			__builder.OpenElement(3, "input");
			__builder.AddAttribute(4, "type", "checkbox");
			// These attributes are added after type, and the later attribute wins, so an entry
			// named type in AdditionalAttributes replaces checkbox.
			__builder.AddMultipleAttributes(5, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
			__builder.AddAttribute(6, "b-w3wg1z1xap");
			__builder.CloseElement();
			__builder.AddMarkupContent(7, "\n    ");
			__builder.OpenElement(8, "span");
			__builder.AddAttribute(9, "b-w3wg1z1xap");
			__builder.AddContent(10, Label);
			__builder.CloseElement();
			__builder.CloseElement();
		}
		#pragma warning restore 219, 168
		[global::Microsoft.AspNetCore.Components.ParameterAttribute(CaptureUnmatchedValues = true)] public Dictionary<string, object> AdditionalAttributes { get; set; }
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] [EditorRequired] public string Label { get; set; } = "";
		[global::Microsoft.AspNetCore.Components.InjectAttribute] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] public string CssClass { get; set; } = "";
	}
}
