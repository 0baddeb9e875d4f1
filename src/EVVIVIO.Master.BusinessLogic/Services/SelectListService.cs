/*
 * Returns every host as a select list item, sorted by name, with the host id as a string value and
 * the name as text.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Select lists shared by every user (a singleton, so no user's access groups apply).
/// </summary>
public class SelectListService : ISelectListService
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public SelectListService(IMasterDatabaseFactory databaseFactory)
    {
        _databaseFactory = databaseFactory;
    }

    public Task<List<SelectListItem>> ListHosts() =>
        _databaseFactory.QueryAsync<Host, List<SelectListItem>>(q => q
            .OrderBy(h => h.Name)
            .Select(h => new SelectListItem { Value = h.Id.ToString(), Text = h.Name })
            .ToListAsync());
}
