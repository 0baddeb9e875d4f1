using System.Linq.Expressions;
using EVVIVIO.Master.Common.Identity;

namespace EVVIVIO.Master.Common.Infrastructure;

/// <summary>
/// The only way main-version code reaches the database. Each call runs on its own short-lived
/// context. <c>include</c> adds related data to the query before <c>query</c> runs on it (a lambda
/// such as <c>p => p.Include(x => x.AccessGroup)</c> or a <see cref="QueryInclude{TEntity}"/>);
/// <c>user</c> is the user the query runs for, the current user when null.
/// </summary>
public interface IMasterDatabaseFactory
{
    Task<TResult> QueryAsync<TEntity, TResult>(
        Func<IQueryable<TEntity>, Task<TResult>> query,
        Func<IQueryable<TEntity>, IQueryable<TEntity>>? include = null,
        IMasterUser? user = null,
        CancellationToken cancellationToken = default)
        where TEntity : class;

    Task<List<TEntity>> QueryAsync<TEntity>(
        Func<IQueryable<TEntity>, Task<List<TEntity>>> query,
        Func<IQueryable<TEntity>, IQueryable<TEntity>>? include = null,
        IMasterUser? user = null,
        CancellationToken cancellationToken = default)
        where TEntity : class;

    Task<TResult> QuerySingleAsync<TEntity, TResult>(
        Func<IQueryable<TEntity>, Task<TResult>> query,
        Func<IQueryable<TEntity>, IQueryable<TEntity>>? include = null,
        IMasterUser? user = null,
        CancellationToken cancellationToken = default)
        where TEntity : class;

    Task<TEntity?> QuerySingleAsync<TEntity>(
        Func<IQueryable<TEntity>, Task<TEntity?>> query,
        Func<IQueryable<TEntity>, IQueryable<TEntity>>? include = null,
        IMasterUser? user = null,
        CancellationToken cancellationToken = default)
        where TEntity : class;

    Task<TEntity?> GetByIdAsync<TEntity>(
        long id,
        Func<IQueryable<TEntity>, IQueryable<TEntity>>? include = null,
        IMasterUser? user = null,
        CancellationToken cancellationToken = default)
        where TEntity : class;

    Task<int> CountAsync<TEntity>(
        Expression<Func<TEntity, bool>> predicate,
        IMasterUser? user = null,
        CancellationToken cancellationToken = default)
        where TEntity : class;

    Task<bool> HasAnyAsync<TEntity>(
        Expression<Func<TEntity, bool>> predicate,
        IMasterUser? user = null,
        CancellationToken cancellationToken = default)
        where TEntity : class;

    /// <summary>
    /// Runs <paramref name="action"/> in one database transaction; changes are saved only when it
    /// calls <see cref="IMasterUnitOfWork.CommitAsync"/>, and rolled back when it throws.
    /// </summary>
    Task RunInTransactionAsync(Func<IMasterUnitOfWork, Task> action, CancellationToken cancellationToken = default);
}
