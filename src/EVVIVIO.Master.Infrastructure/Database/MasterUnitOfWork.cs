/*
 * Wraps one context and its open transaction for a single write. Lookups are tracked, so edits to
 * found entities are saved, and insert, update and delete only stage changes. CommitAsync then
 * saves those changes and commits the transaction.
 */
using System.Linq.Expressions;
using EVVIVIO.Master.Common.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace EVVIVIO.Master.Infrastructure.Database;

public class MasterUnitOfWork : IMasterUnitOfWork
{
    private readonly DbContext _context;
    private readonly IDbContextTransaction _transaction;

    public MasterUnitOfWork(DbContext context, IDbContextTransaction transaction)
    {
        _context = context;
        _transaction = transaction;
    }

    public Task<TEntity?> FindAsync<TEntity>(Expression<Func<TEntity, bool>> predicate,
        Func<IQueryable<TEntity>, IQueryable<TEntity>>? include = null, CancellationToken cancellationToken = default)
        where TEntity : class
    {
        IQueryable<TEntity> query = _context.Set<TEntity>();
        return (include?.Invoke(query) ?? query).FirstOrDefaultAsync(predicate, cancellationToken);
    }

    public void Insert<TEntity>(TEntity entity) where TEntity : class => _context.Add(entity);

    public void Update<TEntity>(TEntity entity) where TEntity : class => _context.Update(entity);

    public void Delete<TEntity>(TEntity entity) where TEntity : class => _context.Remove(entity);

    public async Task CommitAsync(CancellationToken cancellationToken = default)
    {
        // Saving first sends the staged changes inside the transaction, and committing then makes
        // them durable; if saving throws, the commit is not reached.
        await _context.SaveChangesAsync(cancellationToken);
        await _transaction.CommitAsync(cancellationToken);
    }
}
