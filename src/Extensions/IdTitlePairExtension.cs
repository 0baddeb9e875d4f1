/*
 * Adapts IdTitlePair lists for MVC dropdowns. One method wraps a list in a SelectList bound to the
 * Id and Title properties by name. The other orders pairs by title, with null titles last and
 * optional case-insensitivity.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Extensions
{
    public static class IdTitlePairExtension
    {
        /// <summary>
        /// Converts List&lt;IdTitlePair&gt; to SelectList.
        /// </summary>
        public static SelectList ToSelectList(this List<IdTitlePair> items, object selectedValue = null)
        {
            // Using nameof keeps the binding in step if the properties are renamed. A null
            // selectedValue leaves no option preselected.
            return new SelectList(items, nameof(IdTitlePair.Id), nameof(IdTitlePair.Title), selectedValue);
        }

        /// <summary>
        /// Sorts IdTitlePair list by Title.
        /// </summary>
        public static IEnumerable<IdTitlePair> OrderByTitle(this IEnumerable<IdTitlePair> source, bool ignoreCase = true)
        {
            var comparer = ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
            // Ordering by the bool puts false first, so non-null titles precede nulls. With
            // ignoreCase, "apple" sorts before "Banana". Ordinal case-sensitive order puts
            // "Banana" first because uppercase code points are lower. Execution is deferred until
            // enumeration.
            return source.OrderBy(p => p.Title == null).ThenBy(p => p.Title, comparer); // nulls last
        }
    }
}
