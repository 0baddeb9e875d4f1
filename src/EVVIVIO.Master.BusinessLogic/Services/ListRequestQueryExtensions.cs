using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Reflection;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Applies a list request to a query of list rows: the search term (and the keyword quick filter)
/// over the text columns, the custom filters by column name, the sorters and the page. Works on
/// database queries and on rows in memory alike; columns that hold lists are searched in memory
/// only.
/// </summary>
internal static class ListRequestQueryExtensions
{
    public static IQueryable<T> ApplyFilter<T>(this IQueryable<T> query, ListFilterBase? filter)
    {
        if (filter == null)
        {
            return query;
        }

        var inMemory = query.Provider is not IAsyncQueryProvider;
        var terms = filter.FastFilters
            .Where(f => f.ElementType == FilterElements.FastFilterDefaultValue)
            .Select(f => f.Value)
            .Append(filter.SearchTerm)
            .Where(t => !string.IsNullOrWhiteSpace(t));
        foreach (var term in terms)
        {
            query = query.Where(AnyTextContains<T>(term.Trim(), inMemory));
        }

        foreach (var item in filter.CustomFilters.Where(c => !string.IsNullOrEmpty(c.Value)))
        {
            var property = FindProperty<T>(item.FieldId);
            var predicate = property == null ? null : Condition<T>(property, item, inMemory);
            if (predicate != null)
            {
                query = query.Where(predicate);
            }
        }

        return query;
    }

    public static IQueryable<T> ApplySorting<T>(this IQueryable<T> query, IEnumerable<ListSortingModel>? sorters)
    {
        var ordering = (sorters ?? [])
            .Select(s => (Property: FindProperty<T>(s.Field), s.Dir))
            .Where(s => s.Property != null && !IsTextList(s.Property.PropertyType))
            .Select(s => $"{s.Property!.Name}{(s.Dir == SortType.Descending ? " descending" : string.Empty)}")
            .ToList();
        return ordering.Count == 0 ? query : query.OrderBy(string.Join(", ", ordering));
    }

    private static PropertyInfo? FindProperty<T>(string? name) => string.IsNullOrEmpty(name)
        ? null
        : typeof(T).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

    private static bool IsTextList(Type type) => type != typeof(string) && typeof(IEnumerable<string>).IsAssignableFrom(type);

    private static Expression<Func<T, bool>> AnyTextContains<T>(string term, bool inMemory)
    {
        var row = Expression.Parameter(typeof(T), "row");
        var lowered = term.ToLowerInvariant();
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

        return Expression.Lambda<Func<T, bool>>(body, row);
    }

    private static Expression<Func<T, bool>>? Condition<T>(PropertyInfo property, CustomFilterItem item, bool inMemory)
    {
        var row = Expression.Parameter(typeof(T), "row");
        var member = Expression.Property(row, property);
        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        var values = SplitValues(item.Value);
        Expression? body = null;
        if (type == typeof(string))
        {
            // A choice from a list matches the whole value, typed text a part of it.
            body = item.ValueType is FilterValueTypes.List or FilterValueTypes.MultiList or FilterValueTypes.MultipleSelect
                ? values.Select(v => (Expression)Expression.Equal(member, Expression.Constant(v))).Aggregate(Expression.OrElse)
                : TextContains(member, item.Value.ToLowerInvariant());
        }
        else if (IsTextList(type) && inMemory)
        {
            body = ListAny(member, v => Expression.Call(Expression.Constant(values), typeof(List<string>).GetMethod("Contains")!, v));
        }
        else if (type == typeof(bool) || type == typeof(long) || type == typeof(int))
        {
            var parsed = values.Select(v => ParseOrNull(v, type)).OfType<object>().ToList();
            body = parsed.Count == 0
                ? null
                : parsed.Select(v => (Expression)Expression.Equal(member, Expression.Constant(v, property.PropertyType))).Aggregate(Expression.OrElse);
        }

        return body == null ? null : Expression.Lambda<Func<T, bool>>(body, row);
    }

    private static object? ParseOrNull(string value, Type type) => type == typeof(bool)
        ? bool.TryParse(value, out var b) ? b : null
        : long.TryParse(value, out var l) ? Convert.ChangeType(l, type) : null;

    /// <summary>
    /// Values of a list filter come as a JSON array or separated by commas.
    /// </summary>
    private static List<string> SplitValues(string value) => value
        .Trim('[', ']')
        .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(v => v.Trim('"'))
        .Where(v => v.Length > 0)
        .ToList();

    private static Expression TextContains(Expression text, string loweredTerm) => Expression.AndAlso(
        Expression.NotEqual(text, Expression.Constant(null, typeof(string))),
        Expression.Call(Expression.Call(text, typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes)!),
            typeof(string).GetMethod(nameof(string.Contains), [typeof(string)])!, Expression.Constant(loweredTerm)));

    private static Expression ListAny(Expression list, Func<ParameterExpression, Expression> predicate)
    {
        var value = Expression.Parameter(typeof(string), "value");
        var any = Expression.Call(typeof(Enumerable), nameof(Enumerable.Any), [typeof(string)], list,
            Expression.Lambda<Func<string, bool>>(predicate(value), value));
        return Expression.AndAlso(Expression.NotEqual(list, Expression.Constant(null, list.Type)), any);
    }
}
