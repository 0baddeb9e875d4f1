/*
 * Renders the sticky header shown above an event subscription form: a breadcrumb to the home page
 * and the event subscription list, a title row with a back arrow and the Title text, and an action
 * bar. The action bar depends on IsDisabled and CanEdit. An editable form gets a submit Save
 * button, and a read-only form gets an Edit link only when CanEdit is true. A Cancel link back to
 * the list is always shown. The tree is built by hand with fixed sequence numbers, and each
 * element opened here gets the CssScope attribute so scoped styles match it.
 */
using Master.HtmlHelpers;
using Master.Pages.Common.Elements;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.EventSubscriptions;

public class EventSubscriptionHeaderComponent : ComponentBase
{
	/// <summary>
	/// Added as a value-less attribute on each element; the separator span below is raw markup and
	/// carries the same token written inline, so the two must change together.
	/// </summary>
	private const string CssScope = "b-bd3b3hevnz";

	/// <summary>
	/// The event subscription ID. Null for create mode.
	/// </summary>
	[Parameter]
	public long? Id { get; set; }

	/// <summary>
	/// Whether the form is in read-only mode.
	/// </summary>
	[Parameter]
	public bool IsDisabled { get; set; }

	/// <summary>
	/// Whether the user has edit access.
	/// </summary>
	[Parameter]
	public bool CanEdit { get; set; }

	/// <summary>
	/// Localizer for resources.
	/// </summary>
	[Inject]
	private IStringLocalizer<SharedResource> Localizer { get; set; }

	/// <summary>
	/// File Version Provider for static assets (injected from DI).
	/// </summary>
	[Inject]
	private IFileVersionProvider FileVersionProvider { get; set; }

	/// <summary>
	/// Page title (displayed prominently).
	/// </summary>
	[Parameter]
	public string Title { get; set; } = "Create";

	/// <summary>
	/// Sequence numbers are hard-coded constants that the renderer uses to match elements between
	/// renders, so each call site keeps its own fixed number and they rise in source order.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "event-subscription-header bg-white mb-3 border-bottom sticky-top");
		builder.AddAttribute(2, CssScope);

		// Breadcrumb
		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "event-subscription-header__breadcrumb d-flex align-items-center mb-2");
		builder.AddAttribute(5, CssScope);

		builder.OpenElement(6, "a");
		builder.AddAttribute(7, "href", "/");
		builder.AddAttribute(8, "class", "d-flex align-items-center text-decoration-none");
		builder.AddAttribute(9, CssScope);
		builder.OpenElement(10, "img");
		// AddAutoVersion appends a version query derived from the file's content, so browsers
		// fetch the icon again after the file changes.
		builder.AddAttribute(11, "src", FileVersionProvider.AddAutoVersion("/Images/EventSubscriptions/Home.svg"));
		builder.AddAttribute(12, "alt", "Home");
		builder.AddAttribute(13, "class", "event-subscription-header__icon event-subscription-header__icon--small");
		builder.AddAttribute(14, CssScope);
		builder.CloseElement();
		builder.CloseElement();

		builder.AddMarkupContent(15, "\r\n        ");
		// Markup content is not processed by AddAttribute, which is why the scope token sits
		// literally inside the span.
		builder.AddMarkupContent(16, "<span class=\"event-subscription-header__separator mx-2 text-muted\" b-bd3b3hevnz>/</span>\r\n\t\t");

		builder.OpenElement(17, "a");
		builder.AddAttribute(18, "href", "/EventSubscriptions");
		builder.AddAttribute(19, "class", "event-subscription-header__breadcrumb-link text-decoration-none");
		builder.AddAttribute(20, CssScope);
		builder.AddContent(21, Localizer["EventSubscriptions"].Value);
		builder.CloseElement();
		// Closes the breadcrumb container; the close just before ended the home link.
		builder.CloseElement();

		builder.AddMarkupContent(22, "\r\n\r\n    \r\n    ");

		// Title row
		builder.OpenElement(23, "div");
		builder.AddAttribute(24, "class", "event-subscription-header__title-row d-flex align-items-center justify-content-between");
		builder.AddAttribute(25, CssScope);

		builder.OpenElement(26, "div");
		builder.AddAttribute(27, "class", "event-subscription-header__title-group d-flex align-items-center");
		builder.AddAttribute(28, CssScope);

		builder.OpenElement(29, "a");
		builder.AddAttribute(30, "href", "/EventSubscriptions");
		builder.AddAttribute(31, "class", "event-subscription-header__back-btn d-flex align-items-center text-decoration-none me-3");
		builder.AddAttribute(32, CssScope);
		builder.OpenElement(33, "img");
		builder.AddAttribute(34, "src", FileVersionProvider.AddAutoVersion("/Images/EventSubscriptions/Arrow left.svg"));
		builder.AddAttribute(35, "alt", "Back");
		builder.AddAttribute(36, "class", "event-subscription-header__icon event-subscription-header__icon--medium");
		builder.AddAttribute(37, CssScope);
		builder.CloseElement();
		builder.CloseElement();

		builder.AddMarkupContent(38, "\r\n            ");

		builder.OpenElement(39, "h1");
		builder.AddAttribute(40, "class", "event-subscription-header__title m-0 fs-4 fw-semibold");
		builder.AddAttribute(41, CssScope);
		builder.AddContent(42, Title);
		builder.CloseElement();
		// Closes the title group so the actions div becomes its sibling in the title row, where
		// justify-content-between pushes it to the far side.
		builder.CloseElement();

		builder.AddMarkupContent(43, "\r\n\r\n\t\t");

		// Actions
		builder.OpenElement(44, "div");
		builder.AddAttribute(45, "class", "event-subscription-header__actions d-flex align-items-center");
		builder.AddAttribute(46, CssScope);

		// Three outcomes: an editable form gets a submit Save button, a read-only form with
		// CanEdit gets an Edit link (Id 42 gives /EventSubscriptions/Edit/42), and a read-only
		// form without CanEdit gets no primary action.
		if (!IsDisabled)
		{
			builder.OpenComponent<Button>(47);
			builder.AddComponentParameter(48, "Variant", ButtonVariant.Filled);
			builder.AddComponentParameter(49, "Type", "submit");
			builder.AddAttribute(50, "ChildContent", (RenderFragment)(content => content.AddContent(51, Localizer["Save"].Value)));
			builder.CloseComponent();
		}
		else if (CanEdit)
		{
			builder.OpenComponent<Button>(52);
			builder.AddComponentParameter(53, "Variant", ButtonVariant.Filled);
			builder.AddComponentParameter(54, "Href", $"/EventSubscriptions/Edit/{Id}");
			builder.AddAttribute(55, "ChildContent", (RenderFragment)(content => content.AddContent(56, Localizer["Edit"].Value)));
			builder.CloseComponent();
		}

		// Cancel is rendered in every mode and always links back to the list.
		builder.OpenComponent<Button>(57);
		builder.AddComponentParameter(58, "Variant", ButtonVariant.Secondary);
		builder.AddComponentParameter(59, "Href", "/EventSubscriptions");
		builder.AddAttribute(60, "ChildContent", (RenderFragment)(content => content.AddContent(61, Localizer["Cancel"].Value)));
		builder.CloseComponent();

		// Closes the actions div, then the title row, then the root div.
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}
}
