/*
 * Renders the sticky header of the work definition pages: a breadcrumb with a home icon and a
 * Tasks link, a back arrow, the title, and a set of action links or buttons chosen by Mode. In
 * Details mode it shows task history, an optional work queue link and Edit. In Edit mode it shows
 * Save and a Cancel that returns to the details page. In Create mode it shows Create and a Cancel
 * that returns to the list. Any other Mode value leaves the actions container empty. All visible
 * text comes from Localizer, except Title.
 */
using Master.HtmlHelpers;
using Master.Pages.Common.Elements;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.WorkDefinitions.Components;

public class HeaderComponent : ComponentBase
{
    /// <summary>
    /// Interpolated into every details-related URL; a null Id becomes an empty string, so Details
    /// links end as "/WorkItems?workDefinitionId=" and "/WorkDefinitions/Edit/".
    /// </summary>
    [Parameter]
    public int? Id { get; set; }

    /// <summary>
    /// Rendered as plain text inside the h1, so markup in it is escaped rather than interpreted.
    /// </summary>
    [Parameter]
    public string Title { get; set; }

    [Parameter]
    public string? SubTitle { get; set; }

    /// <summary>
    /// Read only in Details mode, where a null value drops the work queue link entirely.
    /// </summary>
    [Parameter]
    public int? WorkQueueId { get; set; }

    /// <summary>
    /// Selects the action set; the breadcrumb, back arrow and title render the same in every mode.
    /// </summary>
    [Parameter]
    public PageMode Mode { get; set; }

    [Inject]
    private IStringLocalizer<SharedResource> Localizer { get; set; } = default!;

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "work-definition-header bg-white mb-3 border-bottom sticky-top");
        __builder.AddAttribute(2, "b-rbenbix7bu");

        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "work-definition-header__breadcrumb d-flex align-items-center mb-2");
        __builder.AddAttribute(5, "b-rbenbix7bu");
        __builder.OpenElement(6, "a");
        __builder.AddAttribute(7, "href", "/");
        __builder.AddAttribute(8, "class", "d-flex align-items-center text-decoration-none");
        __builder.AddAttribute(9, "b-rbenbix7bu");
        __builder.OpenElement(10, "img");
        // AddAutoVersion appends a content-based version query to the path, so browsers fetch the
        // icon again when the file changes. If the file cannot be found, the path is returned
        // unchanged.
        __builder.AddAttribute(11, "src", FileVersionProvider.AddAutoVersion("/Images/WorkDefinitions/Home.svg"));
        __builder.AddAttribute(12, "alt", "Home");
        __builder.AddAttribute(13, "class", "work-definition-header__icon work-definition-header__icon--small");
        __builder.AddAttribute(14, "b-rbenbix7bu");
        __builder.CloseElement();
        __builder.CloseElement();
        // The whitespace markup keeps the gaps between the inline breadcrumb pieces that the
        // layout shows.
        __builder.AddMarkupContent(15, "\n        ");
        __builder.AddMarkupContent(16, "<span class=\"work-definition-header__separator mx-2 text-muted\" b-rbenbix7bu>/</span>\n        ");
        __builder.OpenElement(17, "a");
        __builder.AddAttribute(18, "href", "/WorkDefinitions");
        __builder.AddAttribute(19, "class", "work-definition-header__breadcrumb-link text-decoration-none");
        __builder.AddAttribute(20, "b-rbenbix7bu");
        // If the key "Tasks" has no resource entry, the localizer returns the key name itself, so
        // the link reads "Tasks" instead of failing.
        __builder.AddContent(21, Localizer["Tasks"].Value);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(22, "\n\n    \n    ");

        __builder.OpenElement(23, "div");
        __builder.AddAttribute(24, "class", "work-definition-header__title-row d-flex align-items-center justify-content-between");
        __builder.AddAttribute(25, "b-rbenbix7bu");
        __builder.OpenElement(26, "div");
        __builder.AddAttribute(27, "class", "work-definition-header__title-group d-flex align-items-center");
        __builder.AddAttribute(28, "b-rbenbix7bu");
        // The back arrow goes to the list page in every mode, including Edit, where it leaves the
        // page without the Cancel route to the details page.
        __builder.OpenElement(29, "a");
        __builder.AddAttribute(30, "href", "/WorkDefinitions");
        __builder.AddAttribute(31, "class", "work-definition-header__back-btn d-flex align-items-center text-decoration-none me-3");
        __builder.AddAttribute(32, "b-rbenbix7bu");
        __builder.OpenElement(33, "img");
        __builder.AddAttribute(34, "src", FileVersionProvider.AddAutoVersion("/Images/WorkDefinitions/Arrow left.svg"));
        __builder.AddAttribute(35, "alt", "Back");
        __builder.AddAttribute(36, "class", "work-definition-header__icon work-definition-header__icon--medium");
        __builder.AddAttribute(37, "b-rbenbix7bu");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(38, "\n            ");
        __builder.OpenElement(39, "h1");
        __builder.AddAttribute(40, "class", "work-definition-header__title m-0 fs-4 fw-semibold");
        __builder.AddAttribute(41, "b-rbenbix7bu");
        __builder.AddContent(42, Title);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(43, "\n\n        ");

        __builder.OpenElement(44, "div");
        __builder.AddAttribute(45, "class", "work-definition-header__actions d-flex align-items-center");
        __builder.AddAttribute(46, "b-rbenbix7bu");
        // Each branch uses its own sequence numbers, so switching Mode replaces the buttons
        // instead of reusing the previous mode's components.
        if (Mode == PageMode.Details)
        {
            __builder.OpenComponent<Button>(47);
            __builder.AddComponentParameter(48, "Variant", ButtonVariant.Ghost);
            // For Id 42 this gives "/WorkItems?workDefinitionId=42". The icon paths handed to
            // Button carry no version query, unlike the img sources above.
            __builder.AddComponentParameter(49, "Href", $"/WorkItems?workDefinitionId={Id}");
            __builder.AddComponentParameter(50, "IconLeft", "/Images/WorkDefinitions/History.svg");
            __builder.AddAttribute(51, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(52, Localizer["Logs_TaskHistory"].Value);
            }));
            __builder.CloseComponent();
            if (WorkQueueId.HasValue)
            {
                __builder.OpenComponent<Button>(53);
                __builder.AddComponentParameter(54, "Variant", ButtonVariant.Ghost);
                // For WorkQueueId 7 this gives "/WorkQueues?workQueueId=7".
                __builder.AddComponentParameter(55, "Href", $"/WorkQueues?workQueueId={WorkQueueId}");
                __builder.AddComponentParameter(56, "IconLeft", "/Images/WorkDefinitions/Task queue.svg");
                __builder.AddAttribute(57, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    __builder2.AddContent(58, Localizer["TaskQueue_link"].Value);
                }));
                __builder.CloseComponent();
            }
            __builder.OpenComponent<Button>(59);
            __builder.AddComponentParameter(60, "Variant", ButtonVariant.Primary);
            __builder.AddComponentParameter(61, "Href", $"/WorkDefinitions/Edit/{Id}");
            __builder.AddComponentParameter(62, "IconLeft", "/Images/WorkDefinitions/Edit.svg");
            __builder.AddAttribute(63, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(64, Localizer["Edit"].Value);
            }));
            __builder.CloseComponent();
        }
        else if (Mode == PageMode.Edit)
        {
            __builder.OpenComponent<Button>(65);
            __builder.AddComponentParameter(66, "Variant", ButtonVariant.Filled);
            // Only the Type is passed here; what Save submits depends on the form this header is
            // placed in.
            __builder.AddComponentParameter(67, "Type", "submit");
            __builder.AddAttribute(68, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(69, Localizer["Save"].Value);
            }));
            __builder.CloseComponent();
            __builder.OpenComponent<Button>(70);
            __builder.AddComponentParameter(71, "Variant", ButtonVariant.Secondary);
            // Cancel returns to this definition's details page, e.g.
            // "/WorkDefinitions/Details/42".
            __builder.AddComponentParameter(72, "Href", $"/WorkDefinitions/Details/{Id}");
            __builder.AddAttribute(73, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(74, Localizer["Cancel"].Value);
            }));
            __builder.CloseComponent();
        }
        else if (Mode == PageMode.Create)
        {
            __builder.OpenComponent<Button>(75);
            __builder.AddComponentParameter(76, "Variant", ButtonVariant.Filled);
            // Create submits the same way as Save, through Type "submit" and the surrounding form.
            __builder.AddComponentParameter(77, "Type", "submit");
            __builder.AddAttribute(78, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(79, Localizer["Create"].Value);
            }));
            __builder.CloseComponent();
            __builder.OpenComponent<Button>(80);
            __builder.AddComponentParameter(81, "Variant", ButtonVariant.Secondary);
            // No Id exists yet in Create mode, so Cancel returns to the list page.
            __builder.AddComponentParameter(82, "Href", "/WorkDefinitions");
            __builder.AddAttribute(83, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(84, Localizer["Cancel"].Value);
            }));
            __builder.CloseComponent();
        }
        // These three closes end the actions div, the title row and the outer header div, in that
        // order; they must match the three elements still open.
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
