using System.Globalization;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Reflection;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Search, custom filters, sorting and paging of list rows, on database queries and on rows in
/// memory alike, and the values of a list request's filters.
/// </summary>
public static class ListQueryExtensions
{
    private static readonly char[] Separators = [',', ';', '|'];

    /// <summary>
    /// The access groups whose records the user may see besides the records of no group, for
    /// records that take their group from another entity; null for an administrator (every group).
    /// </summary>
    public static async Task<List<long?>?> VisibleGroupIdsAsync(this IMasterUser user) =>
        user.IsAdmin ? null : (await user.GetAccessGroupIdsAsync()).Select(id => (long?)id).ToList();

    /// <summary>
    /// Keeps the rows where one of the fields contains the search term (case-insensitive).
    /// </summary>
    public static IQueryable<T> Search<T>(this IQueryable<T> query, string? term, params Expression<Func<T, string?>>[] fields)
    {
        if (string.IsNullOrWhiteSpace(term) || fields.Length == 0)
        {
            return query;
        }

        var row = Expression.Parameter(typeof(T), "r");
        var lowered = Expression.Constant(term.Trim().ToLower());
        Expression? any = null;
        foreach (var field in fields)
        {
            var value = new ParameterReplacer(field.Parameters[0], row).Visit(field.Body);
            var contains = Expression.AndAlso(
                Expression.NotEqual(value, Expression.Constant(null, typeof(string))),
                Expression.Call(Expression.Call(value, nameof(string.ToLower), Type.EmptyTypes), nameof(string.Contains), Type.EmptyTypes, lowered));
            any = any == null ? contains : Expression.OrElse(any, contains);
        }

        return query.Where(Expression.Lambda<Func<T, bool>>(any!, row));
    }

    /// <summary>
    /// Keeps the rows where a text column contains the search term, and likewise for each keyword
    /// quick filter; columns that hold lists of text are searched in memory only.
    /// </summary>
    public static IQueryable<T> SearchAll<T>(this IQueryable<T> query, ListFilterBase? filter)
    {
        var inMemory = query.Provider is not IAsyncQueryProvider;
        var terms = (filter?.FastFilters ?? [])
            .Where(f => f.ElementType == FilterElements.FastFilterDefaultValue)
            .Select(f => f.Value)
            .Append(filter?.SearchTerm)
            .Where(t => !string.IsNullOrWhiteSpace(t));
        foreach (var term in terms)
        {
            var row = Expression.Parameter(typeof(T), "r");
            var lowered = term!.Trim().ToLowerInvariant();
            Expression body = Expression.Constant(false);
            foreach (var property in typeof(T).GetProperties().Where(p => p.Name != "ServiceField"))
            {
                if (property.PropertyType == typeof(string))
                {
                    body = Expression.OrElse(body, TextContains(Expression.Property(row, property), lowered));
                }
                else if (inMemory && IsTextList(property.PropertyType))
                {
                    body = Expression.OrElse(body, ListAny(Expression.Property(row, property), v => TextContains(v, lowered)));
                }
            }

            query = query.Where(Expression.Lambda<Func<T, bool>>(body, row));
        }

        return query;
    }

    /// <summary>
    /// Applies each custom filter whose field is a property of the row (after renaming through
    /// <paramref name="fields"/>, which may name a nested path such as "Agent.Id"). Several values
    /// (separated by commas or as a JSON array) match any of them; typed text matches by
    /// containment, a choice from a list the whole value; a column holding a list of text (in
    /// memory only) matches when it holds one of the values; one date matches that day, two dates a
    /// range.
    /// </summary>
    public static IQueryable<T> Filter<T>(this IQueryable<T> query, ListFilterBase? filter, IReadOnlyDictionary<string, string>? fields = null)
    {
        foreach (var item in filter?.CustomFilters ?? [])
        {
            if (string.IsNullOrWhiteSpace(item.FieldId) || string.IsNullOrWhiteSpace(item.Value))
            {
                continue;
            }

            var path = fields != null && fields.TryGetValue(item.FieldId, out var mapped) ? mapped : item.FieldId;
            var row = Expression.Parameter(typeof(T), "r");
            var member = BuildPath(row, path);
            if (member == null)
            {
                continue;
            }

            var predicate = BuildPredicate(member, item, query.Provider is not IAsyncQueryProvider);
            if (predicate != null)
            {
                query = query.Where(Expression.Lambda<Func<T, bool>>(predicate, row));
            }
        }

        return query;
    }

    /// <summary>
    /// Sorts by the sorters whose field (renamed through <paramref name="fields"/>, which may name a
    /// nested path) is a property of the row, else by the default field; the rows are then ordered
    /// by Id where they have one, so that pages do not overlap.
    /// </summary>
    public static IQueryable<T> Sort<T>(this IQueryable<T> query, IEnumerable<ListSortingModel>? sorters, string defaultField,
        bool defaultDescending = false, IReadOnlyDictionary<string, string>? fields = null) =>
        query.Sort(sorters, field => fields != null && fields.TryGetValue(field, out var mapped) ? mapped : field,
            defaultField + (defaultDescending ? " desc" : string.Empty));

    /// <summary>
    /// Sorts by the sorters whose field <paramref name="columns"/> maps to a property path of the row
    /// (other fields are ignored), else by <paramref name="defaultOrder"/> (such as "Name, Id" or
    /// "StartTime descending"); then by Id as <see cref="Sort{T}(IQueryable{T}, IEnumerable{ListSortingModel}?, string, bool, IReadOnlyDictionary{string, string}?)"/>.
    /// </summary>
    public static IQueryable<T> Sort<T>(this IQueryable<T> query, IEnumerable<ListSortingModel>? sorters,
        IReadOnlyDictionary<string, string> columns, string defaultOrder) =>
        query.Sort(sorters, field => columns.TryGetValue(field, out var mapped) ? mapped : null, defaultOrder);

    /// <summary>
    /// One page; a take of zero or less takes every row from <paramref name="skip"/>.
    /// </summary>
    public static IQueryable<T> Page<T>(this IQueryable<T> query, int skip, int take)
    {
        query = query.Skip(Math.Max(skip, 0));
        return take > 0 && take < int.MaxValue ? query.Take(take) : query;
    }

    /// <summary>
    /// The page of rows and the count of all rows, from the database or from rows in memory; a take
    /// of zero or less takes every row.
    /// </summary>
    public static async Task<ListItemsResult<T>> ToPageAsync<T>(this IQueryable<T> query, int skip, int take)
    {
        var inMemory = query.Provider is not Microsoft.EntityFrameworkCore.Query.IAsyncQueryProvider;
        var total = inMemory ? query.Count() : await query.CountAsync();
        var page = query.Page(skip, take);
        return new ListItemsResult<T> { Items = inMemory ? page.ToList() : await page.ToListAsync(), Total = total };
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

    /// <summary>
    /// Orders by the sorters whose field <paramref name="path"/> turns into a sortable property path,
    /// else by <paramref name="defaultOrder"/>, then by Id where the row has one and the order does
    /// not name it yet, so that pages do not overlap.
    /// </summary>
    private static IQueryable<T> Sort<T>(this IQueryable<T> query, IEnumerable<ListSortingModel>? sorters, Func<string, string?> path,
        string defaultOrder)
    {
        var row = Expression.Parameter(typeof(T), "r");
        var orderings = new List<string>();
        foreach (var sorter in sorters ?? [])
        {
            var field = string.IsNullOrEmpty(sorter.Field) ? null : path(sorter.Field);
            var member = string.IsNullOrEmpty(field) ? null : BuildPath(row, field);
            if (member != null && IsSortable(member.Type))
            {
                orderings.Add(field + (sorter.Dir == SortType.Descending ? " desc" : string.Empty));
            }
        }

        if (orderings.Count == 0)
        {
            orderings.Add(defaultOrder);
        }

        if (FindProperty(typeof(T), "Id") != null
            && !orderings.SelectMany(o => o.Split(',')).Any(o => o.Trim().Split(' ')[0].Equals("Id", StringComparison.OrdinalIgnoreCase)))
        {
            orderings.Add("Id");
        }

        return query.OrderBy(string.Join(", ", orderings));
    }

    private static List<long> ParseIds(IEnumerable<string> values) =>
        values.Select(v => long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? id : (long?)null)
            .Where(id => id.HasValue).Select(id => id!.Value).ToList();

    private static bool IsTextList(Type type) => type != typeof(string) && typeof(IEnumerable<string>).IsAssignableFrom(type);

    /// <summary>
    /// Values of a list filter come as a JSON array or separated by commas.
    /// </summary>
    private static string[] SplitValues(string value) => value
        .Trim('[', ']')
        .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(v => v.Trim('"'))
        .Where(v => v.Length > 0)
        .ToArray();

    private static Expression TextContains(Expression text, string loweredTerm) => Expression.AndAlso(
        Expression.NotEqual(text, Expression.Constant(null, typeof(string))),
        Expression.Call(Expression.Call(text, nameof(string.ToLower), Type.EmptyTypes), nameof(string.Contains), Type.EmptyTypes, Expression.Constant(loweredTerm)));

    private static Expression ListAny(Expression list, Func<ParameterExpression, Expression> predicate)
    {
        var value = Expression.Parameter(typeof(string), "value");
        var any = Expression.Call(typeof(Enumerable), nameof(Enumerable.Any), [typeof(string)], list,
            Expression.Lambda<Func<string, bool>>(predicate(value), value));
        return Expression.AndAlso(Expression.NotEqual(list, Expression.Constant(null, list.Type)), any);
    }

    private static PropertyInfo? FindProperty(Type type, string? name) =>
        string.IsNullOrEmpty(name) ? null : type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

    private static bool IsSortable(Type type)
    {
        var t = Nullable.GetUnderlyingType(type) ?? type;
        return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(DateTime) || t == typeof(DateTimeOffset) || t == typeof(TimeSpan)
               || t == typeof(decimal) || t == typeof(Guid);
    }

    private static Expression? BuildPath(Expression row, string path)
    {
        Expression current = row;
        foreach (var part in path.Split('.'))
        {
            var property = FindProperty(current.Type, part);
            if (property == null)
            {
                return null;
            }

            current = Expression.Property(current, property);
        }

        return current;
    }

    private static Expression? BuildPredicate(Expression member, CustomFilterItem item, bool inMemory)
    {
        var type = Nullable.GetUnderlyingType(member.Type) ?? member.Type;
        var values = SplitValues(item.Value);
        if (type == typeof(string))
        {
            if (item.ValueType is not (FilterValueTypes.List or FilterValueTypes.MultiList or FilterValueTypes.MultipleSelect))
            {
                return TextContains(member, item.Value.Trim().ToLowerInvariant());
            }

            return values.Length == 0 ? null : values.Select(v => (Expression)Expression.Equal(member, Expression.Constant(v))).Aggregate(Expression.OrElse);
        }

        if (IsTextList(type))
        {
            return inMemory && values.Length > 0 ? ListAny(member, v => Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), [typeof(string)], Expression.Constant(values), v)) : null;
        }

        if (type == typeof(DateTime))
        {
            var dates = values.Select(v => DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d) ? d : (DateTime?)null)
                .Where(d => d.HasValue).Select(d => DateTime.SpecifyKind(d!.Value, DateTimeKind.Utc)).ToList();
            if (dates.Count == 0)
            {
                return null;
            }

            var from = dates.Count == 1 ? dates[0].Date : dates.Min();
            var to = dates.Count == 1 ? dates[0].Date.AddDays(1) : dates.Max();
            return Expression.AndAlso(
                Expression.GreaterThanOrEqual(member, Expression.Constant(from, member.Type)),
                dates.Count == 1 ? Expression.LessThan(member, Expression.Constant(to, member.Type)) : Expression.LessThanOrEqual(member, Expression.Constant(to, member.Type)));
        }

        var parsed = values.Select(v => Parse(type, v)).Where(v => v != null).ToList();
        if (parsed.Count == 0)
        {
            return null;
        }

        var list = Array.CreateInstance(member.Type, parsed.Count);
        for (var i = 0; i < parsed.Count; i++)
        {
            list.SetValue(parsed[i], i);
        }

        return Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), [member.Type], Expression.Constant(list), member);
    }

    private static object? Parse(Type type, string value)
    {
        if (type.IsEnum)
        {
            return Enum.TryParse(type, value, true, out var e) && Enum.IsDefined(type, e!) ? e : null;
        }

        if (type == typeof(bool))
        {
            return bool.TryParse(value, out var b) ? b : value == "1" ? true : value == "0" ? false : null;
        }

        if (type == typeof(Guid))
        {
            return Guid.TryParse(value, out var g) ? g : null;
        }

        try
        {
            return type.IsPrimitive || type == typeof(decimal) ? Convert.ChangeType(value, type, CultureInfo.InvariantCulture) : null;
        }
        catch (Exception e) when (e is FormatException or OverflowException)
        {
            return null;
        }
    }

    private sealed class ParameterReplacer(ParameterExpression from, Expression to) : ExpressionVisitor
    {
        protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : base.VisitParameter(node);
    }
}
