/*
 * Renders the access-group filter as a text-box-like control: an optional group icon, a readonly
 * input for the choice, a clear button, a dropdown arrow, a badge, and a hidden options panel. The
 * panel holds a search box and one row per access group. Nothing in this markup opens the panel or
 * filters rows. Instead it exposes fixed ids and data attributes, and the C# side reacts only
 * through the input's change event. Rows come from AccessGroups, so they are absent until
 * OnInitializedAsync has filled that list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.Common.GlobalFilter
{
	#pragma warning disable 219, 168

	public partial class AccessGroupGlobalFilter
	{
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "id", "globalFilterContainer");
			__builder.AddAttribute(2, "class", "mx-3 global-filter");
			// tabindex 0 makes the outer container focusable, while the inner input uses -1, so
			// keyboard focus lands on the container.
			__builder.AddAttribute(3, "tabindex", "0");
			__builder.AddAttribute(4, "b-1cldov4qic");
			__builder.OpenElement(5, "div");
			__builder.AddAttribute(6, "class", "d-flex justify-content-between align-items-start");
			__builder.AddAttribute(7, "b-1cldov4qic");
			// When Collapsed, the group icon is left out and the clear button is styled hidden
			// below, leaving the input and arrow.
			if (!Collapsed)
			{
				__builder.OpenElement(8, "div");
				__builder.AddAttribute(9, "id", "groupIcon");
				__builder.AddAttribute(10, "class", "filter-icon flex-shrink-0");
				__builder.AddAttribute(11, "b-1cldov4qic");
				__builder.OpenElement(12, "img");
				// Each icon path passes through AddAutoVersion with the injected
				// FileVersionProvider declared at the end of this class.
				__builder.AddAttribute(13, "src", global::Master.HtmlHelpers.FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, "/Images/group.svg"));
				__builder.AddAttribute(14, "width", "16");
				__builder.AddAttribute(15, "height", "16");
				__builder.AddAttribute(16, "b-1cldov4qic");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.OpenElement(17, "input");
			__builder.AddAttribute(18, "id", "globalFilterInput");
			// The placeholder is the shared localizer's entry for the key AccessGroupName; the
			// search box below uses the key Search.
			__builder.AddAttribute(19, "placeholder", (string)((IStringLocalizer)Localizer)["AccessGroupName"]);
			// Readonly with no value argument, so the input's value cannot be edited by typing.
			__builder.AddAttribute(20, "readonly");
			__builder.AddAttribute(21, "type", "text");
			__builder.AddAttribute(22, "class", "input-text flex-grow-1 flex-shrink-1");
			__builder.AddAttribute(23, "tabindex", "-1");
			// The change event's value goes to ChangeInputEventHandlerAsync, which looks it up by
			// title, the same string each option row carries in data-value.
			__builder.AddAttribute(24, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, ChangeInputEventHandlerAsync));
			__builder.AddAttribute(25, "b-1cldov4qic");
			__builder.CloseElement();
			__builder.AddMarkupContent(26, "\n\n\t\t");
			__builder.OpenElement(27, "div");
			__builder.AddAttribute(28, "id", "clearFilterButton");
			__builder.AddAttribute(29, "class", "filter-icon clear-icon-button flex-shrink-0");
			__builder.AddAttribute(30, "hidden");
			// The inline display follows Collapsed: none when collapsed, flex otherwise.
			__builder.AddAttribute(31, "style", Collapsed ? "display: none;" : "display: flex;");
			__builder.AddAttribute(32, "b-1cldov4qic");
			__builder.OpenElement(33, "img");
			__builder.AddAttribute(34, "src", global::Master.HtmlHelpers.FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, "/Images/close.svg"));
			__builder.AddAttribute(35, "width", "16");
			__builder.AddAttribute(36, "height", "16");
			__builder.AddAttribute(37, "b-1cldov4qic");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(38, "\n\n\t\t");
			__builder.OpenElement(39, "div");
			__builder.AddAttribute(40, "id", "customSelectButton");
			__builder.AddAttribute(41, "class", "filter-icon flex-shrink-0");
			__builder.AddAttribute(42, "b-1cldov4qic");
			__builder.OpenElement(43, "img");
			__builder.AddAttribute(44, "src", global::Master.HtmlHelpers.FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, "/Images/arrowDown.svg"));
			__builder.AddAttribute(45, "width", "16");
			__builder.AddAttribute(46, "height", "16");
			__builder.AddAttribute(47, "b-1cldov4qic");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(48, "\n\n\t");
			__builder.OpenElement(49, "span");
			__builder.AddAttribute(50, "id", "filterBadge");
			__builder.AddAttribute(51, "class", "badge");
			__builder.AddAttribute(52, "hidden");
			__builder.AddAttribute(53, "b-1cldov4qic");
			__builder.OpenElement(54, "img");
			__builder.AddAttribute(55, "src", global::Master.HtmlHelpers.FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, "/Images/badge.svg"));
			__builder.AddAttribute(56, "width", "10");
			__builder.AddAttribute(57, "height", "10");
			__builder.AddAttribute(58, "b-1cldov4qic");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(59, "\n\n\t");
			__builder.OpenElement(60, "div");
			__builder.AddAttribute(61, "id", "customSelectOptions");
			__builder.AddAttribute(62, "class", "custom-select-options");
			// The options panel starts with display none, so the rows below are in the page but
			// not visible until that style changes.
			__builder.AddAttribute(63, "style", "display: none;");
			__builder.AddAttribute(64, "b-1cldov4qic");
			__builder.OpenElement(65, "div");
			__builder.AddAttribute(66, "class", "search-container");
			__builder.AddAttribute(67, "b-1cldov4qic");
			__builder.OpenElement(68, "input");
			__builder.AddAttribute(69, "id", "globalFilterSearchInput");
			__builder.AddAttribute(70, "placeholder", (string)((IStringLocalizer)Localizer)["Search"]);
			__builder.AddAttribute(71, "type", "text");
			__builder.AddAttribute(72, "class", "search-input");
			__builder.AddAttribute(73, "b-1cldov4qic");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(74, "\n\t\t");
			__builder.OpenElement(75, "div");
			__builder.AddAttribute(76, "class", "scrollable-list-container");
			__builder.AddAttribute(77, "b-1cldov4qic");
			// An indexed loop, so each row can expose its position as data-index alongside the
			// group's Id and Title.
			for (var i = 0; i < AccessGroups.Count; i++)
			{
				__builder.OpenElement(78, "div");
				__builder.AddAttribute(79, "class", "option");
				__builder.AddAttribute(80, "data-index", i);
				__builder.AddAttribute(81, "data-id", AccessGroups[i].Id);
				// data-id holds the numeric Id, but the change handler resolves the id again from
				// the title in data-value.
				__builder.AddAttribute(82, "data-value", AccessGroups[i].Title);
				__builder.AddAttribute(83, "tabindex", "-1");
				__builder.AddAttribute(84, "b-1cldov4qic");
				__builder.OpenElement(85, "span");
				__builder.AddAttribute(86, "b-1cldov4qic");
				// Title is both the visible text and the data-value, so what the user sees is
				// exactly what the handler matches.
				__builder.AddContent(87, AccessGroups[i].Title);
				__builder.CloseElement();
				__builder.AddMarkupContent(88, "\n\t\t\t\t\t");
				__builder.OpenElement(89, "img");
				// Every row gets the same checkmark image; whether it shows depends on styling.
				__builder.AddAttribute(90, "src", global::Master.HtmlHelpers.FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, "/Images/checkmark.svg"));
				__builder.AddAttribute(91, "b-1cldov4qic");
				__builder.CloseElement();
				__builder.CloseElement();
			}
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
		}
		#pragma warning restore 219, 168
		[global::Microsoft.AspNetCore.Components.InjectAttribute] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
	}
}
