/*
 * Stores warehouse settings through the database factory. List searches name and path, applies the
 * filter and sorters, projects to list items and returns one page. Create, update and delete each
 * run in their own transaction and commit there. Deleting is refused while any
 * WarehouseSettingToEntity row still refers to the setting.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The stored warehouse settings. A setting that stores the files of an entity type is not deleted.
/// </summary>
public class WarehouseSettingsProvider(IMasterDatabaseFactory databaseFactory) : IWarehouseSettingsProvider
{
    public Task<ListItemsResult<WarehouseSettingsViewModelListItem>> List(WarehouseSettingsListFilter? filters, ListSortingModel[] sorters, int timeZoneOffset, int skip, int take)
        => databaseFactory.QueryAsync<WarehouseSetting, ListItemsResult<WarehouseSettingsViewModelListItem>>(q => q
            .Search(filters?.SearchTerm, w => w.Name, w => w.Path)
            .Filter(filters)
            .Sort(sorters, nameof(WarehouseSetting.Name))
            .Select(w => new WarehouseSettingsViewModelListItem { Id = w.Id, Name = w.Name, Type = w.Type.ToString(), ServiceField = w.Path })
            .ToPageAsync(skip, take));

    public Task<WarehouseSetting?> GetById(long id) => databaseFactory.GetByIdAsync<WarehouseSetting>(id);

    public async Task<WarehouseSetting> CreateAsync(WarehouseSettingsModel model)
    {
        var setting = new WarehouseSetting { Name = model.Name, Path = model.Path, Type = model.Type };
        await databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Insert(setting);
            await db.CommitAsync();
        });
        return setting;
    }

    public async Task<WarehouseSetting> UpdateAsync(WarehouseSettingsModelEdit model)
    {
        // setting is assigned inside the transaction lambda and read after it. A missing row
        // throws out of the lambda, so the null-forgiving return is reached only once the setting
        // is set.
        WarehouseSetting? setting = null;
        await databaseFactory.RunInTransactionAsync(async db =>
        {
            setting = await db.FindAsync<WarehouseSetting>(w => w.Id == model.Id) ?? throw new ItemNotFoundException($"Warehouse setting {model.Id} not found");
            // Only Path is changed; Name and Type keep their stored values.
            setting.Path = model.Path;
            await db.CommitAsync();
        });
        return setting!;
    }

    public async Task DeleteAsync(long id)
    {
        // The reference check runs before the transaction and throws ReferenceDeletionException,
        // so a referenced setting is never loaded for deletion.
        if (await databaseFactory.HasAnyAsync<WarehouseSettingToEntity>(l => l.WarehouseSettingId == id))
        {
            throw new ReferenceDeletionException($"Warehouse setting {id} stores the files of an entity type");
        }

        await databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Delete(await db.FindAsync<WarehouseSetting>(w => w.Id == id) ?? throw new ItemNotFoundException($"Warehouse setting {id} not found"));
            await db.CommitAsync();
        });
    }
}
