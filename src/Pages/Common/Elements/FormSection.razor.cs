/*
 * Renders a div with the form-section class around the caller's child content and forwards any
 * extra attributes to that div. FormSectionSlim derives from this class and reuses its
 * ChildContent and AdditionalAttributes parameters with its own markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.Common.Elements
{
	#pragma warning disable 219, 168

	public partial class FormSection: ComponentBase
	{
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "form-section");
			// These attributes are added after the fixed class, so a class entry in
			// AdditionalAttributes replaces form-section rather than adding to it.
			__builder.AddMultipleAttributes(2, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
			__builder.AddAttribute(3, "b-7o26bugzle");
			__builder.AddContent(4, ChildContent);
			__builder.CloseElement();
		}
		#pragma warning restore 219, 168
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] public RenderFragment ChildContent { get; set; } = null!;
		[global::Microsoft.AspNetCore.Components.ParameterAttribute(CaptureUnmatchedValues = true)] public Dictionary<string, object> AdditionalAttributes { get; set; }
		[global::Microsoft.AspNetCore.Components.InjectAttribute] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
	}
}
