/*
 * Builds the sticky header of an event-subscription page directly as a render tree. It draws a
 * breadcrumb (a home icon and a link to the list), then a title row with a back arrow and the
 * Title heading, then an action bar. IsDisabled and CanEdit together decide whether that bar shows
 * a submit button, an edit link built from Id, or neither. A cancel link to the list always
 * follows. Every element gets the same scope attribute, so styles keyed on that attribute apply
 * across the header.
 */
using Master.HtmlHelpers;
using Master.Pages.Common.Elements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;

namespace Master.Pages.EventSubscriptions;

public class EventSubscriptionHeaderComponent : ComponentBase
{
	/// <summary>
	/// Added as a valueless attribute to every element and also written into the raw separator
	/// markup, so one selector on this attribute covers the whole header.
	/// </summary>
	private const string CssScope = "b-lmaa1x1843";

	[Inject]
	private IStringLocalizer<Shared.SharedResource> Localizer { get; set; }

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; }

    /// <summary>
    /// Heading text, shown as given and not localized; it is "Create" when the parent passes
    /// nothing.
    /// </summary>
    [Parameter]
	public string Title { get; set; } = "Create";
	[Parameter]
	public long? Id { get; set; }
	[Parameter]
	public bool IsDisabled { get; set; } = false;
	[Parameter]
	public bool CanEdit { get; set; } = false;

	/// <summary>
	/// Sequence numbers are fixed literals that rise through the source, so diffing between renders
	/// can pair frames by position. Each Open must meet its Close at the same nesting depth, and
	/// the three closes at the end shut the actions, title-row and outer divs in that order.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "event-subscription-header bg-white mb-3 border-bottom sticky-top");
		builder.AddAttribute(2, CssScope);

		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "event-subscription-header__breadcrumb d-flex align-items-center mb-2");
		builder.AddAttribute(5, CssScope);

		builder.OpenElement(6, "a");
		builder.AddAttribute(7, "href", "/");
		builder.AddAttribute(8, "class", "d-flex align-items-center text-decoration-none");
		builder.AddAttribute(9, CssScope);
		builder.OpenElement(10, "img");
		// AddAutoVersion appends a content-based version query to the path, so browsers fetch the
		// icon again when the file changes.
		builder.AddAttribute(11, "src", FileVersionProvider.AddAutoVersion("/Images/EventSubscriptions/Home.svg"));
		builder.AddAttribute(12, "alt", "Home");
		builder.AddAttribute(13, "class", "event-subscription-header__icon event-subscription-header__icon--small");
		builder.AddAttribute(14, CssScope);
		builder.CloseElement();
		builder.CloseElement();

		// Raw markup skips attribute handling, so the scope attribute has to be concatenated into
		// the string itself.
		builder.AddMarkupContent(15, "<span class=\"event-subscription-header__separator mx-2 text-muted\" " + CssScope + ">/</span>");

		builder.OpenElement(16, "a");
		builder.AddAttribute(17, "href", "/EventSubscriptions");
		builder.AddAttribute(18, "class", "event-subscription-header__breadcrumb-link text-decoration-none");
		builder.AddAttribute(19, CssScope);
		builder.AddContent(20, Localizer["EventSubscriptions"].Value);
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(21, "div");
		builder.AddAttribute(22, "class", "event-subscription-header__title-row d-flex align-items-center justify-content-between");
		builder.AddAttribute(23, CssScope);

		builder.OpenElement(24, "div");
		builder.AddAttribute(25, "class", "event-subscription-header__title-group d-flex align-items-center");
		builder.AddAttribute(26, CssScope);

		builder.OpenElement(27, "a");
		builder.AddAttribute(28, "href", "/EventSubscriptions");
		builder.AddAttribute(29, "class", "event-subscription-header__back-btn d-flex align-items-center text-decoration-none me-3");
		builder.AddAttribute(30, CssScope);
		builder.OpenElement(31, "img");
		builder.AddAttribute(32, "src", FileVersionProvider.AddAutoVersion("/Images/EventSubscriptions/Arrow left.svg"));
		builder.AddAttribute(33, "alt", "Back");
		builder.AddAttribute(34, "class", "event-subscription-header__icon event-subscription-header__icon--medium");
		builder.AddAttribute(35, CssScope);
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(36, "h1");
		builder.AddAttribute(37, "class", "event-subscription-header__title m-0 fs-4 fw-semibold");
		builder.AddAttribute(38, CssScope);
		builder.AddContent(39, Title);
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(40, "div");
		builder.AddAttribute(41, "class", "event-subscription-header__actions d-flex align-items-center");
		builder.AddAttribute(42, CssScope);

		// There are three outcomes. An editable form gets a submit Save button. A read-only form
		// with CanEdit gets an Edit link. A read-only form without CanEdit (IsDisabled true,
		// CanEdit false) gets no primary button, only Cancel.
		if (!IsDisabled)
		{
			builder.OpenComponent<Button>(43);
			builder.AddComponentParameter(44, "Variant", ButtonVariant.Filled);
			builder.AddComponentParameter(45, "Type", "submit");
			builder.AddComponentParameter(46, "ChildContent", (RenderFragment)(content => content.AddContent(47, Localizer["Save"].Value)));
			builder.CloseComponent();
		}
		else if (CanEdit)
		{
			builder.OpenComponent<Button>(48);
			builder.AddComponentParameter(49, "Variant", ButtonVariant.Filled);
			// With Id null, the interpolation leaves the last segment empty, giving
			// "/EventSubscriptions/Edit/".
			builder.AddComponentParameter(50, "Href", $"/EventSubscriptions/Edit/{Id}");
			builder.AddComponentParameter(51, "ChildContent", (RenderFragment)(content => content.AddContent(52, Localizer["Edit"].Value)));
			builder.CloseComponent();
		}

		builder.OpenComponent<Button>(53);
		builder.AddComponentParameter(54, "Variant", ButtonVariant.Secondary);
		builder.AddComponentParameter(55, "Href", "/EventSubscriptions");
		builder.AddComponentParameter(56, "ChildContent", (RenderFragment)(content => content.AddContent(57, Localizer["Cancel"].Value)));
		builder.CloseComponent();

		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}
}
