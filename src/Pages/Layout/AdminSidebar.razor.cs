/*
 * Builds the admin sidebar menu from AdminPages.Items, adds a Maintenance entry whose URL comes
 * from the injected RedirectPaths, and marks each item active when the current browser path
 * matches its URL. All of this runs once in OnInitialized, so active state reflects the path at
 * that time.
 */
using Microsoft.AspNetCore.Components;
using EVVIVIO.Master.Common.Constants;

namespace Master.Pages.Layout
{
    public partial class AdminSidebar
    {

        [Inject]
        private RedirectPaths RedirectPaths { get; set; } = null!;

        private List<AdminSidebarItem> MenuItems { get; set; } = new(); 

        protected override void OnInitialized()
        {
            MenuItems = [.. AdminPages.Items.Select(p => new AdminSidebarItem(p.ResourceKey, p.Url))];
            // Inserted before the last entry; with thirteen pages it lands at index 12, ahead of
            // the logs link.
            MenuItems.Insert(MenuItems.Count - 1, new AdminSidebarItem("Maintenance_link", RedirectPaths.MaintenancePath));
            UpdateActiveState();
        }

        private void UpdateActiveState()
        {
            var path = new Uri(NavigationManager.Uri).AbsolutePath;

            foreach (var item in MenuItems)
            {
                item.IsActive = IsPathMatch(path, item.Url);
            }
        }

        /// <summary>
        /// Case-insensitive exact or sub-path match: /Hosts matches /hosts and /Hosts/5 but not
        /// /HostsArchive, because the slash is appended before StartsWith.
        /// </summary>
        private static bool IsPathMatch(string currentPath, string itemUrl)
        {
            return currentPath.Equals(itemUrl, StringComparison.OrdinalIgnoreCase) ||
             currentPath.StartsWith(itemUrl + "/", StringComparison.OrdinalIgnoreCase);
        }

        private sealed class AdminSidebarItem(string name, string url)
        {
            public string Name { get; } = name;

            public string Url { get; } = url;

            public bool IsActive { get; set; }
        }
    }
}
