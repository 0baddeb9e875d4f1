/*
 * Renders one radio button and a matching label per item, all sharing SelectName, so the browser
 * keeps one selected and submits its Value under that name. Each label's text is looked up in the
 * shared localizer, with item.Text used as the key. Items defaults to an empty list, which yields
 * an empty group container.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.Pages.Common.Elements
{
	#pragma warning disable 219, 168

	public partial class HtmxRadio<TItem> : ComponentBase where TItem : SelectListItem
	{
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "radio-group-buttons");
			__builder.AddAttribute(2, "b-62hr4t27db");
			foreach(var item in Items)
			{
				__builder.OpenElement(3, "div");
				__builder.AddAttribute(4, "class", "radio-group-input-container");
				__builder.AddAttribute(5, "b-62hr4t27db");
				__builder.OpenElement(6, "input");
				__builder.AddAttribute(7, "type", "radio");
				// The item value is also the element id, which the label's for attribute below
				// references, so clicking the label selects this radio.
				__builder.AddAttribute(8, "id", item.Value);
				__builder.AddAttribute(9, "name", SelectName);
				__builder.AddAttribute(10, "value", item.Value);
				// A false Selected leaves the checked attribute out entirely; only true renders
				// it.
				__builder.AddAttribute(11, "checked", item.Selected);
				__builder.AddAttribute(12, "b-62hr4t27db");
				__builder.CloseElement();
				__builder.AddMarkupContent(13, "\n\t\t\t");
				__builder.OpenElement(14, "label");
				__builder.AddAttribute(15, "for", item.Value);
				__builder.AddAttribute(16, "b-62hr4t27db");
				// The cast converts the LocalizedString to its string value.
				__builder.AddContent(17, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)SharedLocalizer)[item.Text]);
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
		}
		#pragma warning restore 219, 168
		[global::Microsoft.AspNetCore.Components.InjectAttribute] private Microsoft.Extensions.Localization.IStringLocalizer<Master.Shared.SharedResource> SharedLocalizer { get; set; } = null!;
		[global::Microsoft.AspNetCore.Components.InjectAttribute] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] public List<TItem> Items { get; set; } = [];
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] [EditorRequired] public string SelectName { get; set; } = "";
	}
}
