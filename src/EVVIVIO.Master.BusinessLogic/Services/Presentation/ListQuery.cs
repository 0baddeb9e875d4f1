using System.Globalization;
using System.Linq.Dynamic.Core;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// Sorting, paging and filter values of the list services.
/// </summary>
internal static class ListQuery
{
    private static readonly char[] Separators = [',', ';', '|'];

    /// <summary>
    /// Sorts by the list columns that <paramref name="columns"/> maps to entity property paths
    /// (other columns are ignored), else by <paramref name="defaultOrder"/>.
    /// </summary>
    public static IQueryable<T> Sort<T>(this IQueryable<T> query, IEnumerable<ListSortingModel>? sorters,
        IReadOnlyDictionary<string, string> columns, string defaultOrder)
    {
        var clauses = (sorters ?? [])
            .Where(s => !string.IsNullOrEmpty(s.Field) && columns.ContainsKey(s.Field))
            .Select(s => columns[s.Field] + (s.Dir == SortType.Descending ? " descending" : string.Empty))
            .ToList();
        return query.OrderBy(clauses.Count > 0 ? string.Join(", ", clauses) + ", Id" : defaultOrder);
    }

    /// <summary>
    /// One page; <paramref name="take"/> of zero or less takes every row from <paramref name="skip"/>.
    /// </summary>
    public static IQueryable<T> Page<T>(this IQueryable<T> query, int skip, int take)
    {
        query = query.Skip(Math.Max(skip, 0));
        return take > 0 ? query.Take(take) : query;
    }

    /// <summary>
    /// The values of the custom filters on the field, split where the value holds a list.
    /// </summary>
    public static List<string> Values(this ListFilterBase? filter, string fieldId) =>
        (filter?.CustomFilters ?? [])
        .Where(f => string.Equals(f.FieldId, fieldId, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(f.Value))
        .SelectMany(f => f.Value.Split(Separators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        .ToList();

    public static List<long> Ids(this ListFilterBase? filter, string fieldId) => ParseIds(filter.Values(fieldId));

    /// <summary>
    /// The values of the quick filters of the given element.
    /// </summary>
    public static List<long> FastIds(this ListFilterBase? filter, FilterElements element) =>
        ParseIds((filter?.FastFilters ?? [])
            .Where(f => f.ElementType == element && !string.IsNullOrWhiteSpace(f.Value))
            .SelectMany(f => f.Value.Split(Separators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)));

    /// <summary>
    /// The search term in lower case, or null when there is none.
    /// </summary>
    public static string? Term(this ListFilterBase? filter) =>
        string.IsNullOrWhiteSpace(filter?.SearchTerm) ? null : filter.SearchTerm.Trim().ToLowerInvariant();

    private static List<long> ParseIds(IEnumerable<string> values) =>
        values.Select(v => long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? id : (long?)null)
            .Where(id => id.HasValue).Select(id => id!.Value).ToList();
}
