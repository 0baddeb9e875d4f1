/*
 * Gives callers short-lived database contexts. Each query opens a fresh context, reads without
 * change tracking, applies optional includes, narrows the rows to the user's access groups and
 * disposes the context once the query's task finishes. Writes go through RunInTransactionAsync,
 * which opens a context and a transaction and hands both to a unit of work for the caller's
 * action. All read overloads pass through the first QueryAsync, so filtering and disposal happen
 * in one place.
 */
using System.Linq.Expressions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.Infrastructure.Database;

public class MasterDatabaseFactory : IMasterDatabaseFactory
{
    /// <summary>
    /// Holds no context itself; every call creates and disposes its own.
    /// </summary>
    private readonly IDbContextFactory<MasterDbContext> _contextFactory;

    public MasterDatabaseFactory(IDbContextFactory<MasterDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <summary>
    /// The query must finish within its task, because the context is disposed right after, so a
    /// TResult that is an IQueryable or lazy sequence would fail when enumerated later.
    /// </summary>
    public async Task<TResult> QueryAsync<TEntity, TResult>(Func<IQueryable<TEntity>, Task<TResult>> query,
        Func<IQueryable<TEntity>, IQueryable<TEntity>>? include = null, IMasterUser? user = null,
        CancellationToken cancellationToken = default) where TEntity : class
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await query(await PrepareAsync(context, include, user));
    }

    public Task<List<TEntity>> QueryAsync<TEntity>(Func<IQueryable<TEntity>, Task<List<TEntity>>> query,
        Func<IQueryable<TEntity>, IQueryable<TEntity>>? include = null, IMasterUser? user = null,
        CancellationToken cancellationToken = default) where TEntity : class
        => QueryAsync<TEntity, List<TEntity>>(query, include, user, cancellationToken);

    public Task<TResult> QuerySingleAsync<TEntity, TResult>(Func<IQueryable<TEntity>, Task<TResult>> query,
        Func<IQueryable<TEntity>, IQueryable<TEntity>>? include = null, IMasterUser? user = null,
        CancellationToken cancellationToken = default) where TEntity : class
        => QueryAsync(query, include, user, cancellationToken);

    public Task<TEntity?> QuerySingleAsync<TEntity>(Func<IQueryable<TEntity>, Task<TEntity?>> query,
        Func<IQueryable<TEntity>, IQueryable<TEntity>>? include = null, IMasterUser? user = null,
        CancellationToken cancellationToken = default) where TEntity : class
        => QueryAsync(query, include, user, cancellationToken);

    /// <summary>
    /// Matches on a property named Id read through EF.Property, so it works for any entity with a
    /// long Id; no match gives null, and so does a row the user's groups hide.
    /// </summary>
    public Task<TEntity?> GetByIdAsync<TEntity>(long id, Func<IQueryable<TEntity>, IQueryable<TEntity>>? include = null,
        IMasterUser? user = null, CancellationToken cancellationToken = default) where TEntity : class
        => QueryAsync<TEntity, TEntity?>(q => q.FirstOrDefaultAsync(e => EF.Property<long>(e, "Id") == id, cancellationToken),
            include, user, cancellationToken);

    public Task<int> CountAsync<TEntity>(Expression<Func<TEntity, bool>> predicate, IMasterUser? user = null,
        CancellationToken cancellationToken = default) where TEntity : class
        => QueryAsync<TEntity, int>(q => q.CountAsync(predicate, cancellationToken), null, user, cancellationToken);

    public Task<bool> HasAnyAsync<TEntity>(Expression<Func<TEntity, bool>> predicate, IMasterUser? user = null,
        CancellationToken cancellationToken = default) where TEntity : class
        => QueryAsync<TEntity, bool>(q => q.AnyAsync(predicate, cancellationToken), null, user, cancellationToken);

    public async Task RunInTransactionAsync(Func<IMasterUnitOfWork, Task> action, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Disposing the transaction without a commit rolls it back.
        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
        // The action must call CommitAsync on the unit of work; if it returns without doing so or
        // throws, nothing it staged is saved.
        await action(new MasterUnitOfWork(context, transaction));
    }

    private static async Task<IQueryable<TEntity>> PrepareAsync<TEntity>(DbContext context,
        Func<IQueryable<TEntity>, IQueryable<TEntity>>? include, IMasterUser? user) where TEntity : class
    {
        // No tracking, so the returned entities are detached and changing them saves nothing;
        // writes go through RunInTransactionAsync.
        IQueryable<TEntity> query = context.Set<TEntity>().AsNoTracking();
        if (include != null)
        {
            query = include(query);
        }

        // The filter is added after the includes and narrows only the root rows; related rows
        // brought in by the includes are not filtered.
        return await RestrictAsync(query, user);
    }

    /// <summary>
    /// For a user who is not an administrator, keeps only the records of no access group or of one
    /// of the user's access groups.
    /// </summary>
    internal static async Task<IQueryable<TEntity>> RestrictAsync<TEntity>(IQueryable<TEntity> query, IMasterUser? user)
    {
        // Entity types that don't implement IRestrictedEntity pass unfiltered even for ordinary
        // users, as do all queries made without a user.
        if (user == null || user.IsAdmin || !typeof(IRestrictedEntity).IsAssignableFrom(typeof(TEntity)))
        {
            return query;
        }

        // Builds e => e.AccessGroupId == null || groupIds.Contains(e.AccessGroupId) by hand,
        // because TEntity is not constrained to IRestrictedEntity at compile time. The ids are
        // widened to long? so that Contains matches the nullable property.
        var groupIds = (await user.GetAccessGroupIdsAsync()).Select(id => (long?)id).ToList();
        var entity = Expression.Parameter(typeof(TEntity), "e");
        var groupId = Expression.Property(entity, nameof(IRestrictedEntity.AccessGroupId));
        // With groups 3 and 7, records in group 5 are dropped while those in 3, 7 or no group
        // stay; a user with no groups sees only records with no group.
        var visible = Expression.OrElse(
            Expression.Equal(groupId, Expression.Constant(null, typeof(long?))),
            Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), [typeof(long?)], Expression.Constant(groupIds), groupId));
        return query.Where(Expression.Lambda<Func<TEntity, bool>>(visible, entity));
    }
}
