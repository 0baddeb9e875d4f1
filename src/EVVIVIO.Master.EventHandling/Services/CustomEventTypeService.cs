/*
 * Reads, creates, updates and deletes custom event types on behalf of the current user. Reads go
 * through databaseFactory.GetByIdAsync with the user passed in. UpdateAsync and DeleteAsync call
 * GetByIdAsync first, so any type it does not return for this user makes them throw
 * ItemNotFoundException before a transaction starts. Writes run inside RunInTransactionAsync and
 * end with CommitAsync, and every returned model is built by ToModel.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.EventHandling.Abstractions.Models;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using Master.Common;

namespace EVVIVIO.Master.EventHandling.Services;

/// <summary>
/// Custom event types of the user's access groups. A type that subscriptions listen to is not
/// deleted.
/// </summary>
public class CustomEventTypeService(IMasterDatabaseFactory databaseFactory, IMasterUser user, IDateTimeProvider dateTimeProvider) : ICustomEventTypeService
{
    public async Task<CustomEventTypeModel?> GetByIdAsync(long id)
    {
        var type = await databaseFactory.GetByIdAsync<CustomEventType>(id, user: user);
        // A missing id yields null, not an exception.
        return type == null ? null : ToModel(type);
    }

    public async Task<CustomEventTypeModel> CreateAsync(CustomEventTypeModelNew model)
    {
        var type = new CustomEventType
        {
            Name = model.Name, DisplayName = model.DisplayName, Description = model.Description, Category = model.Category,
            DataSchema = model.DataSchema, IsActive = model.IsActive, AccessGroupId = model.AccessGroupId,
            CreatedBy = user.Login ?? string.Empty, CreatedOn = dateTimeProvider.Now,
        };
        await databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Insert(type);
            await db.CommitAsync();
        });
        // The model is built from the inserted entity after the commit, so it carries whatever Id
        // the entity holds by then.
        return ToModel(type);
    }

    public async Task UpdateAsync(CustomEventTypeModel model)
    {
        // This lookup applies the user. The entity edited below is found again inside the
        // transaction by id alone.
        _ = await GetByIdAsync(model.Id) ?? throw new ItemNotFoundException($"Event type {model.Id} not found");
        await databaseFactory.RunInTransactionAsync(async db =>
        {
            var type = await db.FindAsync<CustomEventType>(t => t.Id == model.Id) ?? throw new ItemNotFoundException($"Event type {model.Id} not found");
            type.Name = model.Name;
            type.DisplayName = model.DisplayName;
            // Category is not copied, so an update keeps the category the type was created with.
            type.Description = model.Description;
            type.DataSchema = model.DataSchema;
            type.IsActive = model.IsActive;
            type.AccessGroupId = model.AccessGroupId;
            type.ModifiedBy = user.Login;
            type.ModifiedOn = dateTimeProvider.Now;
            await db.CommitAsync();
        });
    }

    public async Task DeleteAsync(long id)
    {
        _ = await GetByIdAsync(id) ?? throw new ItemNotFoundException($"Event type {id} not found");
        // Any subscription that points at this type blocks the delete with
        // ReferenceDeletionException. This check runs before, and outside, the transaction that
        // deletes the type.
        if (await databaseFactory.HasAnyAsync<EventSubscription>(s => s.CustomEventTypeId == id))
        {
            throw new ReferenceDeletionException($"Event type {id} is used by event subscriptions");
        }

        await databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Delete((await db.FindAsync<CustomEventType>(t => t.Id == id))!);
            await db.CommitAsync();
        });
    }

    /// <summary>
    /// Category and the created and modified fields are not copied into the model.
    /// </summary>
    private static CustomEventTypeModel ToModel(CustomEventType type) => new()
    {
        Id = type.Id, Name = type.Name, DisplayName = type.DisplayName, Description = type.Description,
        DataSchema = type.DataSchema, IsActive = type.IsActive, AccessGroupId = type.AccessGroupId,
    };
}
