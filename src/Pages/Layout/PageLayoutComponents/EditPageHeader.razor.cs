/*
 * Renders an edit page header. It sets the browser tab title to the localized word "Edit" through
 * PageTitle, then shows that word above an h4 holding the Title parameter. Title has a placeholder
 * default, so the header still renders when the parent omits it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using Master.Shared;

namespace Master.Pages.Layout.PageLayoutComponents
{
    public class EditPageHeader : ComponentBase
    {
		[Parameter]
		public string Title { get; set; } = "Title need to be set";

		[Inject]
		private IStringLocalizer<SharedResource> Localizer { get; set; }

		[Inject]
		private IFileVersionProvider FileVersionProvider { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle content goes to the document head, so only the localized "Edit" reaches
            // the tab title. The Title parameter appears only in the body's h4.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(2, (string)Localizer["Edit"]);
            }));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "page-header");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "page-form-title text-left");
            builder.AddAttribute(7, "style", "color: black");
            // The inline black colour is set here on the element itself, alongside its
            // page-form-title and text-left classes.
            builder.AddContent(8, (string)Localizer["Edit"]);
            builder.CloseElement();
            builder.OpenElement(9, "h4");
            builder.AddContent(10, Title);
            builder.CloseElement();
            builder.CloseElement();
        }
	}
}
