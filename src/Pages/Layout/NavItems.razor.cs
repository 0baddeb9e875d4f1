/*
 * Renders the side navigation as a nested list built from the Items parameter. A top-level item
 * with no sub-items becomes a single link. When the bar is collapsed, an item with sub-items
 * becomes a flyout: its link, a chevron switcher, then a sub-list that repeats the parent link
 * before the children. Otherwise it becomes an accordion whose open classes follow the item's
 * ItemCollapsed flag. A switcher click toggles that flag on the shared MenuItem object, and
 * ComponentBase re-renders after the event callback, which redraws the accordion with the new
 * classes. RenderNavLink builds every link, so the tooltip, icon alt text and label all come from
 * the same localized name.
 */
using Master.HtmlHelpers;
using Master.Models.Layout;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.IDP.Core.Models.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace Master.Pages.Layout
{
    public class NavItems : ComponentBase
    {
        /// <summary>
        /// BuildRenderTree iterates this list directly and calls Any() on each item's SubMenuItems,
        /// so neither the list nor any SubMenuItems may be null.
        /// </summary>
        [Parameter]
        public List<MenuItem> Items { get; set; }

        /// <summary>
        /// Only affects items that have sub-items. True selects the flyout form and false selects
        /// the accordion form.
        /// </summary>
        [Parameter]
        public bool NavBarCollapsed { set; get; }

        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject]
        private IHttpContextAccessor HttpContextAccessor { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IdpConfiguration IdpConfiguration { get; set; }

        [Inject]
        private IStringLocalizer<SharedResource> Localizer { get; set; }

        [Inject]
        private IConfiguration Configuration { get; set; }

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }

        protected override void OnInitialized()
        {
        }

        /// <summary>
        /// Flips the flag on the MenuItem instance itself, so the state lives in the Items list
        /// rather than in this component. It returns a completed task because the click callback is
        /// built from a Task-returning lambda.
        /// </summary>
        private static Task MenuItemClick(MenuItem menuItem)
        {
            menuItem.ItemCollapsed = !menuItem.ItemCollapsed;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns "nav-active-item" or an empty string. Callers append it after "link " or
        /// "nav-bar-item ", so an inactive item's class attribute ends with a space.
        /// </summary>
        private static string ActiveClass(MenuItem menuItem)
        {
            return menuItem.IsActive ? "nav-active-item" : "";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are tied to source positions and reused on each loop pass. Each
            // branch owns a separate range (2–6, 10–26, 30–44), so the diff can match elements of
            // the same shape across renders and never mixes the three shapes.
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "accordion");

            foreach (var menuItem in Items)
            {
                // Example: an item whose SubMenuItems is empty renders as li.nav-bar-item >
                // div.link > NavLink, whatever NavBarCollapsed is.
                if (!menuItem.SubMenuItems.Any())
                {
                    builder.OpenElement(2, "li");
                    builder.AddAttribute(3, "class", "nav-bar-item");
                    builder.OpenElement(4, "div");
                    builder.AddAttribute(5, "class", "link " + ActiveClass(menuItem));
                    RenderNavLink(builder, 6, menuItem, "nav-bar-span");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (NavBarCollapsed)
                {
                    builder.OpenElement(10, "li");
                    builder.AddAttribute(11, "class", "nav-bar-item nav-bar-has-sub");
                    builder.OpenElement(12, "div");
                    builder.AddAttribute(13, "class", "link " + ActiveClass(menuItem));
                    RenderNavLink(builder, 14, menuItem, "nav-bar-span");
                    if (menuItem.SubMenuItems.Any())
                    {
                        builder.OpenElement(15, "div");
                        builder.AddAttribute(16, "class", "nav-bar-submenu-switcher");
                        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MenuItemClick(menuItem)));
                        // In the flyout form the icon is always chevron-right. The toggled flag
                        // changes no markup here and is read only by the accordion form.
                        builder.AddMarkupContent(18, "<i class=\"navbar-collapse-icon bi bi-chevron-right\"></i>");
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // The parent's own link is repeated as the first sub-entry, with the extra
                    // menuLinkText class, so the flyout lists the parent's destination alongside
                    // its children.
                    builder.OpenElement(19, "ul");
                    builder.AddAttribute(20, "class", "nav-bar-sub");
                    builder.OpenElement(21, "li");
                    builder.AddAttribute(22, "class", "nav-bar-item");
                    RenderNavLink(builder, 23, menuItem, "nav-bar-span menuLinkText");
                    builder.CloseElement();
                    foreach (var subMenuItem in menuItem.SubMenuItems)
                    {
                        builder.OpenElement(24, "li");
                        builder.AddAttribute(25, "class", "nav-bar-item " + ActiveClass(subMenuItem));
                        RenderNavLink(builder, 26, subMenuItem, "nav-bar-span");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(30, "li");
                    // When ItemCollapsed is false, the item gets "open" here and "open-sub" on its
                    // sub-list. Example: an item starting with the flag false, clicked once, flips
                    // to true, loses both classes and shows bi-chevron-down.
                    builder.AddAttribute(31, "class", "nav-bar-item " + (menuItem.ItemCollapsed ? "" : "open"));
                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "link " + ActiveClass(menuItem));
                    RenderNavLink(builder, 34, menuItem, "nav-bar-span");
                    if (menuItem.SubMenuItems.Any())
                    {
                        builder.OpenElement(35, "div");
                        builder.AddAttribute(36, "class", "nav-bar-submenu-switcher");
                        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MenuItemClick(menuItem)));
                        builder.OpenElement(38, "i");
                        builder.AddAttribute(39, "class", "navbar-collapse-icon bi " + (menuItem.ItemCollapsed ? "bi-chevron-down" : "bi-chevron-up"));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(40, "ul");
                    builder.AddAttribute(41, "class", "nav-bar-sub " + (menuItem.ItemCollapsed ? "" : "open-sub"));
                    foreach (var subMenuItem in menuItem.SubMenuItems)
                    {
                        builder.OpenElement(42, "li");
                        builder.AddAttribute(43, "class", "nav-bar-item " + ActiveClass(subMenuItem));
                        RenderNavLink(builder, 44, subMenuItem, "nav-bar-span");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Wraps the NavLink in a region so its inner sequence numbers 0–12 form their own space.
        /// Callers can then place it at any sequence position without collisions. Title, alt and
        /// span text all use Localizer[item.Name], and the string cast takes the localized value.
        /// </summary>
        private void RenderNavLink(RenderTreeBuilder builder, int sequence, MenuItem item, string textClass)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<NavLink>(0);
            builder.AddComponentParameter(1, "href", item.Url);
            builder.AddComponentParameter(2, "Title", Localizer[item.Name]);
            // NavLink captures unmatched parameters and forwards them to its anchor. There,
            // data-enhance-nav="false" opts the link out of Blazor enhanced navigation, and Title
            // becomes the anchor's title.
            builder.AddComponentParameter(3, "data-enhance-nav", "false");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(5, "img");
                // Icons go through the same AddAutoVersion helper as the logo image, with the
                // item's own icon path.
                content.AddAttribute(6, "src", FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, item.Icon));
                content.AddAttribute(7, "class", "navbar-ico");
                content.AddAttribute(8, "alt", (string)Localizer[item.Name]);
                content.CloseElement();
                content.AddMarkupContent(9, "\r\n");
                content.OpenElement(10, "span");
                content.AddAttribute(11, "class", textClass);
                content.AddContent(12, (string)Localizer[item.Name]);
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
