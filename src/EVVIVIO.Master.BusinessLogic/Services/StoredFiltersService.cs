/*
 * Reads, stores, deletes and flags the filter sets a user keeps for a list. Reading and storing
 * both pass a set through Supported, which drops custom filters whose field the list does not
 * offer and fast filters it does not support. Storing replaces all items of an existing set with
 * the model's items. Items loads the item collections for every query that needs them.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Filter sets that users store for lists. Filters the list no longer supports are left out when
/// a set is read or stored.
/// </summary>
public class StoredFiltersService : IStoredFiltersService
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public StoredFiltersService(IMasterDatabaseFactory databaseFactory)
    {
        _databaseFactory = databaseFactory;
    }

    public async Task<List<StoredFilterSetModel>> List(string listName, FilterSettingsViewModel supported, IMasterUser user)
    {
        // Only the given user's sets of this list, favorites first and then by name, with their
        // items loaded.
        var sets = await _databaseFactory.QueryAsync<FilterSet>(q => q
                .Where(s => s.ListName == listName && s.UserId == user.Id)
                .OrderByDescending(s => s.IsFavorite).ThenBy(s => s.Name)
                .ToListAsync(),
            Items);
        return sets.Select(s => ToModel(s, supported)).ToList();
    }

    public async Task<StoredFilterSetModel> GetById(long id, FilterSettingsViewModel supported)
    {
        var set = await _databaseFactory.GetByIdAsync<FilterSet>(id, Items) ?? throw new ItemNotFoundException($"Filter set {id} does not exist.");
        return ToModel(set, supported);
    }

    public async Task<long> Update(StoredFilterSetModel filterSet, FilterSettingsViewModel supported, IMasterUser user)
    {
        // Captures the id from inside the transaction so it can be returned after it.
        long id = 0;
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            FilterSet? set = null;
            // Id 0 means a new set. An existing set must belong to the user, otherwise
            // ItemNotFoundException is thrown, even when the id exists for someone else.
            if (filterSet.Id != 0)
            {
                set = await db.FindAsync<FilterSet>(s => s.Id == filterSet.Id && s.UserId == user.Id, Items)
                      ?? throw new ItemNotFoundException($"Filter set {filterSet.Id} does not exist.");
                // Old items are cleared and rebuilt from the model, so the stored set ends up with
                // exactly the model's supported items.
                set.FilterSetItems.Clear();
                set.FilterSetFastItems.Clear();
            }
            else
            {
                set = new FilterSet { ListName = filterSet.ListName, UserId = user.Id };
                db.Insert(set);
            }

            set.Name = filterSet.Name;
            set.IsFavorite = filterSet.IsFavorite;
            set.SearchTerm = filterSet.SearchTerm;
            // Supported filters the model in place and returns it, so the second call below finds
            // the same lists already filtered.
            foreach (var item in Supported(filterSet, supported).CustomFilters)
            {
                set.FilterSetItems.Add(new FilterSetItem
                {
                    FieldId = item.FieldId, ValueType = item.ValueType, FilterElement = item.FilterElement,
                    ConditionOperator = item.ConditionOperator, Value = item.Value,
                });
            }

            foreach (var item in Supported(filterSet, supported).FastFilters)
            {
                // The fast filter element is stored by its enum name; ToModel parses it back and
                // drops names that no longer parse.
                set.FilterSetFastItems.Add(new FilterSetFastItem { Name = item.ElementType.ToString(), Value = item.Value });
            }

            await db.CommitAsync();
            // Read after the commit, so a new set returns the id the insert produced.
            id = set.Id;
        });
        return id;
    }

    /// <summary>
    /// An id with no set is a no-op, not an error.
    /// </summary>
    public Task Delete(long id) => _databaseFactory.RunInTransactionAsync(async db =>
    {
        var set = await db.FindAsync<FilterSet>(s => s.Id == id, Items);
        if (set != null)
        {
            db.Delete(set);
            await db.CommitAsync();
        }
    });

    public Task ToggleFavoriteStatus(long id, bool isFavorite) => _databaseFactory.RunInTransactionAsync(async db =>
    {
        // Unlike Delete, a missing id throws here.
        var set = await db.FindAsync<FilterSet>(s => s.Id == id) ?? throw new ItemNotFoundException($"Filter set {id} does not exist.");
        set.IsFavorite = isFavorite;
        await db.CommitAsync();
    });

    /// <summary>
    /// Loads both item collections; used by List, GetById, Update and Delete.
    /// </summary>
    private static IQueryable<FilterSet> Items(IQueryable<FilterSet> sets) => sets.Include(s => s.FilterSetItems).Include(s => s.FilterSetFastItems);

    private static StoredFilterSetModel ToModel(FilterSet set, FilterSettingsViewModel supported) => Supported(new StoredFilterSetModel
    {
        Id = set.Id,
        Name = set.Name,
        IsFavorite = set.IsFavorite,
        ListName = set.ListName,
        SearchTerm = set.SearchTerm!,
        CustomFilters = set.FilterSetItems.OrderBy(i => i.Id).Select(i => new CustomFilterItem
        {
            FieldId = i.FieldId, ValueType = i.ValueType, FilterElement = i.FilterElement, ConditionOperator = i.ConditionOperator, Value = i.Value!,
        }).ToList(),
        FastFilters = set.FilterSetFastItems.OrderBy(i => i.Id)
            .Select(i => Enum.TryParse<FilterElements>(i.Name, out var element) ? new FastFilterItem { ElementType = element, Value = i.Value! } : null)
            .OfType<FastFilterItem>().ToList(),
    }, supported);

    private static StoredFilterSetModel Supported(StoredFilterSetModel set, FilterSettingsViewModel supported)
    {
        // Field ids are compared without regard to case, so a stored "Status" matches a supported
        // "status".
        var fieldIds = supported.CustomFilters.Select(f => f.FieldId).ToHashSet(StringComparer.OrdinalIgnoreCase);
        set.CustomFilters = set.CustomFilters.Where(f => fieldIds.Contains(f.FieldId)).ToList();
        // The FastFilterDefaultValue element is always kept, even when the list does not list it
        // among its fast filters.
        set.FastFilters = set.FastFilters
            .Where(f => f.ElementType == FilterElements.FastFilterDefaultValue || supported.FastFilters.Contains(f.ElementType)).ToList();
        return set;
    }
}
