/*
 * Renders the side navigation as an accordion list built from Items, in one of three shapes per
 * item. An item with no sub-items is a single link. When NavBarCollapsed is true, a parent becomes
 * a flyout whose list repeats the parent link before its children. Otherwise the parent expands
 * inline, with open/closed classes driven by its ItemCollapsed flag. Clicking a switcher flips
 * that flag on the shared MenuItem object, and the component re-renders because the event callback
 * targets it. Every link is produced by AddNavLink, which wraps the NavLink in its own sequence
 * region.
 */
using Master.Models.Layout;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using FileVersionProviderExtensions = Master.HtmlHelpers.FileVersionProviderExtensions;
using EVVIVIO.Master.IDP.Core.Models.Configuration;
using Microsoft.AspNetCore.Components.Authorization;

namespace Master.Pages.Layout;

public class NavItems : ComponentBase
{
    /// <summary>
    /// Must not be null, and neither may any item's SubMenuItems, because the render loop
    /// enumerates the list and calls Any() on each item's children.
    /// </summary>
    [Parameter] public List<MenuItem> Items { get; set; }
    /// <summary>
    /// Picks the flyout layout (true) or the inline expand/collapse layout (false) for items that
    /// have children.
    /// </summary>
    [Parameter] public bool NavBarCollapsed { get; set; }

    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private IdpConfiguration IdpConfiguration { get; set; }
    [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; }
    [Inject] private IConfiguration Configuration { get; set; }
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; }

    protected override void OnInitialized()
    {
    }

    /// <summary>
    /// Static because it only mutates the passed MenuItem, so the open/closed state lives in the
    /// parent's model objects and survives re-renders as long as the same instances are passed in.
    /// </summary>
    private static Task MenuItemClick(MenuItem menuItem)
    {
        menuItem.ItemCollapsed = !menuItem.ItemCollapsed;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Inactive items give an empty string, so "link " + ActiveClass(item) is "link
    /// nav-active-item" when active and just "link " otherwise.
    /// </summary>
    private static string ActiveClass(MenuItem item) => item.IsActive ? "nav-active-item" : "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "accordion");
        // Sequence numbers are constants repeated on every loop pass and no keys are set, so
        // Blazor diffs the items by position when the list changes.
        foreach (var menuItem in Items)
        {
            if (!menuItem.SubMenuItems.Any())
            {
                builder.OpenElement(2, "li");
                builder.AddAttribute(3, "class", "nav-bar-item");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "link " + ActiveClass(menuItem));
                AddNavLink(builder, 6, menuItem, "nav-bar-span");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (NavBarCollapsed)
            {
                builder.OpenElement(7, "li");
                builder.AddAttribute(8, "class", "nav-bar-item nav-bar-has-sub");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "link " + ActiveClass(menuItem));
                AddNavLink(builder, 11, menuItem, "nav-bar-span");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "nav-bar-submenu-switcher");
                // C# foreach gives each iteration its own menuItem variable, so every handler
                // toggles the item it was created for.
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MenuItemClick(menuItem)));
                builder.AddMarkupContent(15, "<i class=\"navbar-collapse-icon bi bi-chevron-right\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(16, "ul");
                builder.AddAttribute(17, "class", "nav-bar-sub");
                // The flyout repeats the parent link as its first entry, with the extra
                // menuLinkText class on its span.
                builder.OpenElement(18, "li");
                builder.AddAttribute(19, "class", "nav-bar-item");
                AddNavLink(builder, 20, menuItem, "nav-bar-span menuLinkText");
                builder.CloseElement();
                foreach (var subMenuItem in menuItem.SubMenuItems)
                {
                    builder.OpenElement(21, "li");
                    builder.AddAttribute(22, "class", "nav-bar-item " + ActiveClass(subMenuItem));
                    AddNavLink(builder, 23, subMenuItem, "nav-bar-span");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(24, "li");
                // An expanded item (ItemCollapsed false) gets "nav-bar-item open"; a collapsed one
                // gets "nav-bar-item " with no state class.
                builder.AddAttribute(25, "class", "nav-bar-item " + (menuItem.ItemCollapsed ? "" : "open"));
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "link " + ActiveClass(menuItem));
                AddNavLink(builder, 28, menuItem, "nav-bar-span");
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "nav-bar-submenu-switcher");
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MenuItemClick(menuItem)));
                builder.OpenElement(32, "i");
                // Collapsed shows chevron-down and expanded shows chevron-up, read from the same
                // flag as the li and sub-list classes.
                builder.AddAttribute(33, "class", "navbar-collapse-icon bi " + (menuItem.ItemCollapsed ? "bi-chevron-down" : "bi-chevron-up"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(34, "ul");
                // The child list gets open-sub under the same condition that gives its li the open
                // class, so the two stay in step.
                builder.AddAttribute(35, "class", "nav-bar-sub " + (menuItem.ItemCollapsed ? "" : "open-sub"));
                foreach (var subMenuItem in menuItem.SubMenuItems)
                {
                    builder.OpenElement(36, "li");
                    builder.AddAttribute(37, "class", "nav-bar-item " + ActiveClass(subMenuItem));
                    AddNavLink(builder, 38, subMenuItem, "nav-bar-span");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Opening a region lets the sequence numbers inside restart at 0 without clashing with the
    /// caller's numbering, since the caller passes a different outer sequence for each call site.
    /// </summary>
    private void AddNavLink(RenderTreeBuilder builder, int sequence, MenuItem item, string spanClass)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<NavLink>(0);
        // NavLink compares this href with the current address to add its own active class,
        // independent of the IsActive-based class set by the caller.
        builder.AddComponentParameter(1, "href", item.Url);
        builder.AddComponentParameter(2, "Title", Localizer[item.Name]);
        // NavLink passes this attribute to its anchor, which turns off Blazor enhanced navigation
        // so these links do normal page loads.
        builder.AddComponentParameter(3, "data-enhance-nav", "false");
        // The fragment captures item and spanClass and runs when NavLink renders its content; the
        // localized name serves as the link title, the image alt text and the visible label.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(5, "img");
            content.AddAttribute(6, "src", FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, item.Icon));
            content.AddAttribute(7, "class", "navbar-ico");
            content.AddAttribute(8, "alt", (string)Localizer[item.Name]);
            content.CloseElement();
            content.AddMarkupContent(9, "\n");
            content.OpenElement(10, "span");
            content.AddAttribute(11, "class", spanClass);
            content.AddContent(12, (string)Localizer[item.Name]);
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
