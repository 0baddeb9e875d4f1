using System.Linq.Expressions;

namespace EVVIVIO.Master.Common.Infrastructure;

/// <summary>
/// The context handed to <see cref="IMasterDatabaseFactory.RunInTransactionAsync"/>: entities read
/// through it are tracked, Insert and Update stage changes, CommitAsync saves them and commits the
/// transaction.
/// </summary>
public interface IMasterUnitOfWork
{
    Task<TEntity?> FindAsync<TEntity>(
        Expression<Func<TEntity, bool>> predicate,
        Func<IQueryable<TEntity>, IQueryable<TEntity>>? include = null,
        CancellationToken cancellationToken = default)
        where TEntity : class;

    void Insert<TEntity>(TEntity entity) where TEntity : class;

    void Update<TEntity>(TEntity entity) where TEntity : class;

    void Delete<TEntity>(TEntity entity) where TEntity : class;

    Task CommitAsync(CancellationToken cancellationToken = default);
}
