namespace EVVIVIO.Master.Common.Infrastructure;

/// <summary>
/// The related data to load with a query (EF Core Include/ThenInclude calls), named so it can be
/// passed where an include is expected. It converts to the include function that the
/// <see cref="IMasterDatabaseFactory"/> methods take.
/// </summary>
public sealed class QueryInclude<TEntity> where TEntity : class
{
    private readonly Func<IQueryable<TEntity>, IQueryable<TEntity>> _include;

    private QueryInclude(Func<IQueryable<TEntity>, IQueryable<TEntity>> include)
    {
        _include = include;
    }

    /// <summary>
    /// Loads nothing beyond the entity itself.
    /// </summary>
    public static QueryInclude<TEntity> Empty() => new(query => query);

    public static QueryInclude<TEntity> Define(Func<IQueryable<TEntity>, IQueryable<TEntity>> include)
    {
        ArgumentNullException.ThrowIfNull(include);
        return new QueryInclude<TEntity>(include);
    }

    public static implicit operator Func<IQueryable<TEntity>, IQueryable<TEntity>>(QueryInclude<TEntity>? include)
        => include?._include;
}
