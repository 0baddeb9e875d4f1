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

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Search, custom filters, sorting and paging of list rows, applied to the query of projected rows.
/// </summary>
public static class ListQueryExtensions
{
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
    /// Applies each custom filter whose field is a property of the row (after renaming through
    /// <paramref name="fields"/>, which may name a nested path such as "Agent.Id"). Several values
    /// separated by commas match any of them; a string matches by containment; one date matches that
    /// day, two dates a range.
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

            var predicate = BuildPredicate(member, item.Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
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
        bool defaultDescending = false, IReadOnlyDictionary<string, string>? fields = null)
    {
        var row = Expression.Parameter(typeof(T), "r");
        var orderings = new List<string>();
        foreach (var sorter in sorters ?? [])
        {
            var path = sorter.Field != null && fields != null && fields.TryGetValue(sorter.Field, out var mapped) ? mapped : sorter.Field;
            var member = string.IsNullOrEmpty(path) ? null : BuildPath(row, path);
            if (member != null && IsSortable(member.Type))
            {
                orderings.Add(path + (sorter.Dir == SortType.Descending ? " desc" : string.Empty));
            }
        }

        if (orderings.Count == 0)
        {
            orderings.Add(defaultField + (defaultDescending ? " desc" : string.Empty));
        }

        if (FindProperty(typeof(T), "Id") != null && !orderings.Any(o => o.Split(' ')[0] == "Id"))
        {
            orderings.Add("Id");
        }

        return query.OrderBy(string.Join(", ", orderings));
    }

    /// <summary>
    /// The page of rows and the count of all rows, from the database or from rows in memory; a take
    /// of zero or less takes every row.
    /// </summary>
    public static async Task<ListItemsResult<T>> ToPageAsync<T>(this IQueryable<T> query, int skip, int take)
    {
        var inMemory = query.Provider is not Microsoft.EntityFrameworkCore.Query.IAsyncQueryProvider;
        var total = inMemory ? query.Count() : await query.CountAsync();
        var page = query.Skip(Math.Max(skip, 0));
        if (take > 0 && take < int.MaxValue)
        {
            page = page.Take(take);
        }

        return new ListItemsResult<T> { Items = inMemory ? page.ToList() : await page.ToListAsync(), Total = total };
    }

    private static PropertyInfo? FindProperty(Type type, string? name) =>
        string.IsNullOrEmpty(name) ? null : type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

    private static bool IsSortable(Type type)
    {
        var t = Nullable.GetUnderlyingType(type) ?? type;
        return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(DateTime) || t == typeof(decimal) || t == typeof(Guid);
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

    private static Expression? BuildPredicate(Expression member, string[] values)
    {
        var type = Nullable.GetUnderlyingType(member.Type) ?? member.Type;
        if (type == typeof(string))
        {
            return values.Select(v => (Expression)Expression.AndAlso(
                    Expression.NotEqual(member, Expression.Constant(null, typeof(string))),
                    Expression.Call(Expression.Call(member, nameof(string.ToLower), Type.EmptyTypes), nameof(string.Contains), Type.EmptyTypes, Expression.Constant(v.ToLower()))))
                .Aggregate(Expression.OrElse);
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
