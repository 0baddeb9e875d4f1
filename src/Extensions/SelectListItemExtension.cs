/*
 * Turns a dictionary of ids to display names into a SelectListItem list for dropdowns, marking as
 * selected the entry whose key equals selectedItemId.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.Extensions
{
    public static class SelectListItemExtension
    {
        public static List<SelectListItem> ToSelectListItemList(this Dictionary<long, string> accessGroupDictionary, long? selectedItemId = null)
        {
            // The comparison lifts to long?, so a null selectedItemId selects nothing. Item order
            // follows the dictionary's enumeration.
            var list = accessGroupDictionary.Select(s => new SelectListItem()
            {
                Value = s.Key.ToString(),
                Text = s.Value,
                Selected = s.Key == selectedItemId
            }).ToList();
            return list;
        }
    }
}
