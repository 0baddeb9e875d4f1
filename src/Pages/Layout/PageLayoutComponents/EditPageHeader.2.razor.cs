/*
 * Renders the heading for edit pages. It sets the document title to the localized "Edit" through
 * PageTitle, then shows the same word above an h4 holding Title. Title falls back to a placeholder
 * message when the parent leaves it unset.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using Master.Shared;

namespace Master.Pages.Layout.PageLayoutComponents;

public class EditPageHeader : ComponentBase
{
    [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; }
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; }
    [Parameter] public string Title { get; set; } = "Title need to be set";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle only changes the document title when a HeadOutlet is rendered elsewhere in the
        // app.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, (string)Localizer["Edit"])));
        builder.CloseComponent();
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "page-header");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "page-form-title text-left");
        builder.AddAttribute(7, "style", "color: black");
        builder.AddContent(8, (string)Localizer["Edit"]);
        builder.CloseElement();
        builder.OpenElement(9, "h4");
        builder.AddContent(10, Title);
        builder.CloseElement();
        builder.CloseElement();
    }
}
