/*
 * Keeps at most one employee card per identity user id. It offers a lookup by user id, a create of
 * a blank card that can be repeated safely, an upsert of the employee and department fields, and a
 * delete that ignores users without a card. Each write runs inside a transaction of the database
 * factory, looks the card up by user id first and commits only after making its change.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.EmployeeCards;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The employee card of each user account, one per user.
/// </summary>
public class EmployeeCardService : IEmployeeCardService
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public EmployeeCardService(IMasterDatabaseFactory databaseFactory)
    {
        _databaseFactory = databaseFactory;
    }

    /// <summary>
    /// Returns null when the user has no card.
    /// </summary>
    public Task<EmployeeCard?> FindEmployeeCardByAssociatedUserIdAsync(string userId) =>
        _databaseFactory.QuerySingleAsync<EmployeeCard>(q => q.FirstOrDefaultAsync(c => c.IdentityUserId == userId));

    /// <summary>
    /// Calling this twice for the same user still leaves one card; when a card already exists,
    /// nothing is inserted or committed.
    /// </summary>
    public Task CreateEmptyEmployeeCardAsync(string userId) => _databaseFactory.RunInTransactionAsync(async db =>
    {
        if (await db.FindAsync<EmployeeCard>(c => c.IdentityUserId == userId) == null)
        {
            db.Insert(new EmployeeCard { IdentityUserId = userId });
            await db.CommitAsync();
        }
    });

    /// <summary>
    /// Stores the card of the user, creating it when the user has none yet.
    /// </summary>
    public Task UpdateEmployeeCardAsync(string userId, EmployeeCardModelEdit model) => _databaseFactory.RunInTransactionAsync(async db =>
    {
        var card = await db.FindAsync<EmployeeCard>(c => c.IdentityUserId == userId);
        if (card == null)
        {
            card = new EmployeeCard { IdentityUserId = userId };
            db.Insert(card);
        }

        card.EmployeeId = model.EmployeeId;
        card.EmployeeFullName = model.EmployeeFullName;
        card.DepartmentId = model.DepartmentId;
        card.DepartmentName = model.DepartmentName;
        await db.CommitAsync();
    });

    /// <summary>
    /// A user without a card is no error; the transaction ends without a commit.
    /// </summary>
    public Task DeleteEmployeeCardAsync(string userId) => _databaseFactory.RunInTransactionAsync(async db =>
    {
        var card = await db.FindAsync<EmployeeCard>(c => c.IdentityUserId == userId);
        if (card != null)
        {
            db.Delete(card);
            await db.CommitAsync();
        }
    });
}
