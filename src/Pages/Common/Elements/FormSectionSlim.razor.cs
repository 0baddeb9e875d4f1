/*
 * Draws the same wrapper as FormSection, but with the form-section-slim class and its own scoped
 * style attribute. It relies on the inherited ChildContent and AdditionalAttributes parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.Common.Elements
{
	#pragma warning disable 219, 168

	public partial class FormSectionSlim : FormSection
	{
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "form-section-slim");
			// As in the base component, a class entry among the extra attributes overrides
			// form-section-slim, because the later attribute wins.
			__builder.AddMultipleAttributes(2, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
			__builder.AddAttribute(3, "b-7mn60pxaj0");
			__builder.AddContent(4, ChildContent);
			__builder.CloseElement();
		}
		#pragma warning restore 219, 168
		[global::Microsoft.AspNetCore.Components.InjectAttribute] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
	}
}
