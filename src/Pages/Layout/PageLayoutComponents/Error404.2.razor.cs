/*
 * Serves the /Error/404 route and draws one of two not-found designs, chosen on each render by the
 * parity of the current clock ticks. Each branch builds its own markup and then emits the matching
 * inline style block. The two differ in background image, placement, message key, where the home
 * link sits and whether a large "404" numeral appears. The texts are localized through the shared
 * resource.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Shared;

namespace Master.Pages.Layout.PageLayoutComponents;

[Microsoft.AspNetCore.Components.Route("/Error/404")]
public class Error404 : ComponentBase
{
	/// <summary>
	/// Styles for the first design: background 404_bg_0, message row pushed to 40vh, and a .msg-404
	/// rule for the large numeral used only in that branch. Because it is emitted as a style
	/// element, rules such as * and body apply to the whole document while the page is shown.
	/// </summary>
	private const string FirstVariantStyle = "<style>\n        * {\n            font-family: monospace;\n        }\n\n        body {\n            margin: 0;\n        }\n\n        .page-404 {\n            height: 100%;\n            width: 100%;\n            background-image: url(\"/Images/404/404_bg_0.png\");\n            background-repeat: round;\n        }\n\n        .msg-row {\n            display: inline-flex;\n            position: relative;\n            left: 10%;\n            top: 40vh;\n            align-items: center;\n        }\n\n        .msg-404 {\n            color: var(--light-text-primary, #2E85FF);\n            font-family: monospace;\n            font-size: 20vh;\n            font-style: normal;\n            line-height: normal;\n            margin-left: 10%;\n        }\n\n        .main-box-404 {\n            max-width: 300px;\n        }\n\n        .msg-hdr-404 {\n            color: var(--light-text-primary, #2E85FF);\n            font-family: monospace;\n            font-weight: 800;\n            font-size: 50pt;\n        }\n\n        .msg-text-404, .msg-link-404 {\n            color: #0A0C0F;\n            font-size: 2vh;\n            font-style: normal;\n            font-weight: 400;\n        }\n\n    </style>";

	/// <summary>
	/// Styles for the second design: background 404_bg_1 and a full-width row at 45% with left
	/// padding. There is no .msg-404 rule because this branch renders no numeral.
	/// </summary>
	private const string SecondVariantStyle = "<style>\n        * {\n            font-family: monospace;\n        }\n\n        body {\n            margin: 0;\n        }\n\n        .page-404 {\n            height: 100%;\n            width: 100%;\n            background-image: url(\"/Images/404/404_bg_1.png\");\n            background-repeat: round;\n        }\n\n        .msg-row {\n            display: inline-flex;\n            position: relative;\n            top: 45%;\n            align-items: center;\n            width: 100%;\n        }\n\n        .main-box-404 {\n            width: 100%;\n            text-align: left;\n            padding-left: 15%;\n        }\n\n        .msg-hdr-404 {\n            color: var(--light-text-primary, #2E85FF);\n            font-family: monospace;\n            font-weight: 800;\n            font-size: 50pt;\n        }\n\n        .msg-text-404, .msg-link-404 {\n            color: #0A0C0F;\n            font-size: 2vh;\n            font-style: normal;\n            font-weight: 400;\n        }\n\n    </style>";

	[Inject] private IStringLocalizer<SharedResource> Localizer { get; set; }
	[Inject] private IFileVersionProvider FileVersionProvider { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// DateTime.Now is read again on every render, so any re-render can switch designs; for
		// example, an even tick count gives the first design and an odd one the second. The
		// branches use separate sequence ranges (0–19 and 20–37), so a switch replaces the whole
		// tree instead of patching it.
		if (DateTime.Now.Ticks % 2 == 0)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "page-404");
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "msg-row");
			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "main-box-404");
			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", "msg-hdr-404");
			// The first design uses the PageNotFoundOopsMessage2 key, while the second uses
			// PageNotFoundOopsMessage; both append a literal "!" after the localized text.
			builder.AddContent(8, (string)Localizer["PageNotFoundOopsMessage2"]);
			builder.AddMarkupContent(9, "!\n");
			builder.CloseElement();
			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "msg-text-404");
			builder.AddContent(12, (string)Localizer["PageNotFoundMainMessage"]);
			builder.CloseElement();
			// Here the home link sits in its own block under the main message; the second design
			// puts it inline in the same paragraph.
			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "class", "msg-link-404");
			builder.OpenElement(15, "a");
			builder.AddAttribute(16, "href", "/");
			builder.AddContent(17, (string)Localizer["PageNotFoundLinkMessage"]);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			// The numeral is a sibling of main-box-404 inside the inline-flex row, so it appears
			// beside the message box.
			builder.AddMarkupContent(18, "<div class=\"msg-404\">404</div>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(19, FirstVariantStyle);
			// The return stops the second design from also being appended to the same tree.
			return;
		}

		builder.OpenElement(20, "div");
		builder.AddAttribute(21, "class", "page-404");
		builder.OpenElement(22, "div");
		builder.AddAttribute(23, "class", "msg-row");
		builder.OpenElement(24, "div");
		builder.AddAttribute(25, "class", "main-box-404");
		builder.OpenElement(26, "div");
		builder.AddAttribute(27, "class", "msg-hdr-404");
		builder.AddContent(28, (string)Localizer["PageNotFoundOopsMessage"]);
		builder.AddMarkupContent(29, "!\n");
		builder.CloseElement();
		builder.OpenElement(30, "div");
		builder.AddAttribute(31, "class", "msg-text-404");
		builder.AddContent(32, (string)Localizer["PageNotFoundMainMessage"]);
		// The two spaces separate the main message from the inline home link.
		builder.AddContent(33, "  ");
		builder.OpenElement(34, "a");
		builder.AddAttribute(35, "href", "/");
		builder.AddContent(36, (string)Localizer["PageNotFoundLinkMessage"]);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(37, SecondVariantStyle);
	}
}
