/*
 * Renders a select whose first option is an empty placeholder, followed by one option per item
 * with its value, text and selected state. Items that are AccessGroupSelectListItem instances also
 * carry their AccessGroups in a data-access-groups attribute; other SelectListItem types render
 * without it. Option text is used as given, not localized.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.ViewModels.Utils;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.Pages.Common.Elements
{
	#pragma warning disable 219, 168

	public partial class HtmxSelect<TItem> : ComponentBase where TItem : SelectListItem
	{
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "w-100 h-100");
			__builder.OpenElement(2, "select");
			__builder.AddAttribute(3, "id", SelectId);
			__builder.AddAttribute(4, "class", "form-control htmx-select");
			__builder.AddAttribute(5, "name", SelectName);
			__builder.OpenElement(6, "option");
			// A value attribute with no argument renders as present but empty, so choosing this
			// option submits an empty string under SelectName.
			__builder.AddAttribute(7, "value");
			__builder.CloseElement();
			foreach (var item in Items)
			{
				// The two branches use distinct sequence numbers so the renderer can tell the two
				// option shapes apart when diffing between renders.
				if (item is AccessGroupSelectListItem accessGroupItem)
				{
					__builder.OpenElement(8, "option");
					__builder.AddAttribute(9, "value", item.Value);
					// A false Selected omits the attribute rather than writing selected=false.
					__builder.AddAttribute(10, "selected", item.Selected);
					__builder.AddAttribute(11, "data-access-groups", accessGroupItem.AccessGroups);
					__builder.AddContent(12, item.Text);
					__builder.CloseElement();
				}
				else
				{
					__builder.OpenElement(13, "option");
					__builder.AddAttribute(14, "value", item.Value);
					__builder.AddAttribute(15, "selected", item.Selected);
					__builder.AddContent(16, item.Text);
					__builder.CloseElement();
				}
			}
			__builder.CloseElement();
			__builder.CloseElement();
		}
		#pragma warning restore 219, 168
		[global::Microsoft.AspNetCore.Components.InjectAttribute] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] public List<TItem> Items { get; set; } = [];
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] public string SelectId { get; set; } = "";
		[global::Microsoft.AspNetCore.Components.ParameterAttribute] [EditorRequired] public string SelectName { get; set; } = "";
	}
}
