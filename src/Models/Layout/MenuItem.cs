namespace Master.Models.Layout
{
    /// <summary>
    /// Layout menu item with required information to rendering
    /// </summary>
    public class MenuItem
    {        
        /// <summary>
        /// Name of section to localize
        /// </summary>
        public string Name { get;set; }
        /// <summary>
        /// Destination url for section
        /// </summary>
        public string Url { get;set; }

        /// <summary>
        /// Bootstrap icon name after item text
        /// </summary>
        public string Icon { get;set; }

        /// <summary>
        /// Is section is active - have to be select and have different style
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Item is collapsed
        /// </summary>
        public bool ItemCollapsed { get; set; } = true;

        /// <summary>
        /// List of sub items
        /// </summary>
        public List<MenuItem> SubMenuItems { get; set; }

        /// <summary>
        /// IsActive starts false and ItemCollapsed starts true. Callers must set them after
        /// construction to highlight or expand an item.
        /// </summary>
        public MenuItem(string name, string url, string icon, List<MenuItem> subItems = null)
        {
            Name = name;
            Url = url;
            Icon = icon;
            // A null argument becomes an empty list, so views can enumerate SubMenuItems without a
            // null check. A passed list is stored as given, not copied.
            SubMenuItems = subItems ?? new List<MenuItem>();
        }
    }
}
