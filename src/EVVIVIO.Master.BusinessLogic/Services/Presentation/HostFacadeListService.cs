/*
 * Serves the host facade screen: it maps the hosts found by HostQuery into facade list rows and
 * passes the single-host lookup straight through. Paging, streaming and lookup all share
 * HostQuery's filtering and sorting, so they match the host list screen. The database factory and
 * the current user are injected once, and every query runs with that user.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

public class HostFacadeListService : IHostFacadeListService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public HostFacadeListService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public async Task<ListItemsResult<HostFacadeListItem>> ListAsync(HostFacadeListFilter? filter, IEnumerable<ListSortingModel>? sorters, int skip, int take)
    {
        var (hosts, total) = await HostQuery.ListAsync(_database, _user, filter, sorters, skip, take);
        return new ListItemsResult<HostFacadeListItem> { Items = hosts.Select(ToItem).ToList(), Total = total };
    }

    public async IAsyncEnumerable<HostFacadeListItem> StreamAsync(HostFacadeListFilter? filter, IEnumerable<ListSortingModel>? sorters)
    {
        await foreach (var host in HostQuery.StreamAsync(_database, _user, filter, sorters))
        {
            yield return ToItem(host);
        }
    }

    public Task<HostModelEdit?> GetByIdAsync(long id) => HostQuery.GetByIdAsync(_database, _user, id);

    /// <summary>
    /// Version, Description and AccessGroup can be null on the entity. The ! only silences the
    /// nullability warnings, so the row carries null wherever the host has none. Agents come from
    /// the non-deleted agents HostQuery loaded.
    /// </summary>
    private static HostFacadeListItem ToItem(Host host) => new()
    {
        Id = host.Id,
        Name = host.Name,
        Host = host.ToHostItem(),
        Version = host.Version!,
        Description = host.Description!,
        Agents = host.ToAgentItems(),
        AccessGroup = host.ToAccessGroupItem()!,
        CreatedOn = host.CreatedOn,
        ModifiedOn = host.ModifiedOn,
    };
}
