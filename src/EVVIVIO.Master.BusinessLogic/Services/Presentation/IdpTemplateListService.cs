/*
 * Lists the document recognition templates with the current user's access applied. Free-text
 * search covers name and description. Filters and sorting use the shared helpers, with
 * "AccessGroup" redirected to the group's name. The result is paged in the database. Streaming
 * runs one ListAsync call and yields its items.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// Document recognition templates of the user's access groups.
/// </summary>
public class IdpTemplateListService : IIdpTemplateListService
{
    /// <summary>
    /// Makes filtering and sorting on "AccessGroup" use the group's name. Other keys go through
    /// unchanged.
    /// </summary>
    private static readonly Dictionary<string, string> Fields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["AccessGroup"] = "AccessGroup.Name",
    };

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public IdpTemplateListService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public Task<ListItemsResult<IdpTemplateListItem>> ListAsync(IdpTemplateListFilter? filter, IEnumerable<ListSortingModel>? sorters, int skip, int take) =>
        _database.QueryAsync<IdpTemplate, ListItemsResult<IdpTemplateListItem>>(q => q
                .Search(filter?.SearchTerm, t => t.Name, t => t.Description)
                .Filter(filter, Fields)
                .Sort(sorters, "Name", false, Fields)
                .Select(t => new IdpTemplateListItem
                {
                    Id = t.Id,
                    Name = t.Name,
                    Description = t.Description!,
                    AccessGroup = t.AccessGroup != null ? new IdNameItem(t.AccessGroup.Id, t.AccessGroup.Name) : null!,
                    CreatedOn = t.CreatedOn,
                    ModifiedOn = t.ModifiedOn,
                })
                .ToPageAsync(skip, take),
            user: _user);

    public async IAsyncEnumerable<IdpTemplateListItem> StreamAsync(IdpTemplateListFilter? filter, IEnumerable<ListSortingModel>? sorters)
    {
        // Reads the whole result through ListAsync with skip and take 0, then yields it from
        // memory.
        foreach (var item in (await ListAsync(filter, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }
}
