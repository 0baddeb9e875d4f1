/*
 * Serves the /Error/404 route with a not-found page that picks one of two layouts on each render.
 * The choice comes from the parity of DateTime.Now.Ticks, so a re-render can switch variants. Each
 * variant writes its markup and then appends its own inline style block; both blocks use the same
 * class names with different background images and positioning. Messages come from the shared
 * localizer, and both variants link back to the site root.
 */
using System;
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using Master.Shared;
using Task = System.Threading.Tasks.Task;

namespace Master.Pages.Layout.PageLayoutComponents
{
	[Route("/Error/404")]
    public class Error404 : ComponentBase
    {
        /// <summary>
        /// Raw style block emitted after the first variant's markup. Quotes inside url() are
        /// doubled because this is a verbatim string. It also styles .msg-404, the large "404" text
        /// that only this variant renders.
        /// </summary>
        private const string FirstVariantStyle = @"<style>
        * {
            font-family: monospace;
        }

        body {
            margin: 0;
        }

        .page-404 {
            height: 100%;
            width: 100%;
            background-image: url(""/Images/404/404_bg_0.png"");
            background-repeat: round;
        }

        .msg-row {
            display: inline-flex;
            position: relative;
            left: 10%;
            top: 40vh;
            align-items: center;
        }

        .msg-404 {
            color: var(--light-text-primary, #2E85FF);
            font-family: monospace;
            font-size: 20vh;
            font-style: normal;
            line-height: normal;
            margin-left: 10%;
        }

        .main-box-404 {
            max-width: 300px;
        }

        .msg-hdr-404 {
            color: var(--light-text-primary, #2E85FF);
            font-family: monospace;
            font-weight: 800;
            font-size: 50pt;
        }

        .msg-text-404, .msg-link-404 {
            color: #0A0C0F;
            font-size: 2vh;
            font-style: normal;
            font-weight: 400;
        }

    </style>";

        /// <summary>
        /// Styles for the second variant, using the same class names as the first. It sets a
        /// different background image and a full-width, left-padded message box, with no .msg-404
        /// rule since this variant shows no separate 404 text.
        /// </summary>
        private const string SecondVariantStyle = @"<style>
        * {
            font-family: monospace;
        }

        body {
            margin: 0;
        }

        .page-404 {
            height: 100%;
            width: 100%;
            background-image: url(""/Images/404/404_bg_1.png"");
            background-repeat: round;
        }

        .msg-row {
            display: inline-flex;
            position: relative;
            top: 45%;
            align-items: center;
            width: 100%;
        }

        .main-box-404 {
            width: 100%;
            text-align: left;
            padding-left: 15%;
        }

        .msg-hdr-404 {
            color: var(--light-text-primary, #2E85FF);
            font-family: monospace;
            font-weight: 800;
            font-size: 50pt;
        }

        .msg-text-404, .msg-link-404 {
            color: #0A0C0F;
            font-size: 2vh;
            font-style: normal;
            font-weight: 400;
        }

    </style>";

		[Inject]
		private IStringLocalizer<SharedResource> Localizer { get; set; }

		[Inject]
		private IFileVersionProvider FileVersionProvider { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Ticks counts 100-nanosecond units, so parity follows the clock at render time.
            // Example: a tick value ending in 4 takes the first variant, one ending in 7 the
            // second.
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
                // The first variant uses the PageNotFoundOopsMessage2 key and the second uses
                // PageNotFoundOopsMessage. The exclamation mark is separate markup in both, not
                // part of the resource text.
                builder.AddContent(8, (string)Localizer["PageNotFoundOopsMessage2"]);
                builder.AddMarkupContent(9, "!");
                builder.CloseElement();

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "msg-text-404");
                builder.AddContent(12, (string)Localizer["PageNotFoundMainMessage"]);
                builder.CloseElement();

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "msg-link-404");
                builder.OpenElement(15, "a");
                builder.AddAttribute(16, "href", "/");
                builder.AddContent(17, (string)Localizer["PageNotFoundLinkMessage"]);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                // Added after main-box-404 closes, so the big "404" sits beside the message box
                // inside the same msg-row.
                builder.AddMarkupContent(18, "<div class=\"msg-404\">404</div>");
                builder.CloseElement();
                builder.CloseElement();
                // The style block is a sibling emitted after both outer divs close. The return
                // keeps the second variant from rendering too.
                builder.AddMarkupContent(19, FirstVariantStyle);
                return;
            }

            // The second variant uses sequence numbers from 20 upward, so none overlaps the first
            // variant's 0–19. Switching variants between renders therefore yields different frames
            // rather than patched ones.
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "page-404");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "msg-row");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "main-box-404");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "msg-hdr-404");
            builder.AddContent(28, (string)Localizer["PageNotFoundOopsMessage"]);
            builder.AddMarkupContent(29, "!");
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "msg-text-404");
            builder.AddContent(32, (string)Localizer["PageNotFoundMainMessage"]);
            // In this variant the link follows the message on the same line, separated by two
            // spaces, instead of sitting in its own msg-link-404 div.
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
}
