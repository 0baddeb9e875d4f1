/*
 * Turns a set of table rows into list items of type T for one project version. It keeps the ids of
 * the given rows whose work definitions run that version, either pinned to it or, when unpinned,
 * through a project whose active version it is. It then takes the matching rows from the work
 * definition list service and maps each one to T with AutoMapper.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.FeaturesServices;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Master.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Work definition rows (name, project, access group, last status) as the work definitions list gives them.
/// </summary>
public class WorkDefinitionFeaturesService<T> : IWorkDefinitionFeaturesService<T>
{
    private readonly IMasterDatabaseFactory _factory;
    private readonly IMasterUser _user;
    private readonly IWorkDefinitionListService _list;
    private readonly IMapper _mapper;

    public WorkDefinitionFeaturesService(IMasterDatabaseFactory factory, IMasterUser user, IWorkDefinitionListService list, IMapper mapper)
    {
        _factory = factory;
        _user = user;
        _list = list;
        _mapper = mapper;
    }

    public async Task<List<T>> GetByIdsForTableList(IEnumerable<WorkDefinitionViewModelTable> workDefinitions, long projectVersionId)
    {
        // A null input gives an empty id list, so the result is empty.
        var ids = workDefinitions?.Select(w => w.Id).ToList() ?? [];
        var running = await _factory.QueryAsync<WorkDefinition, List<long>>(q => q
            .Where(w => ids.Contains(w.Id) && (w.UsedProjectVersionId == projectVersionId
                                               || (w.UsedProjectVersionId == null && w.Project.ActiveVersionId == projectVersionId)))
            .Select(w => w.Id).ToListAsync(), user: _user);
        // The full list is fetched with an empty filter, no sorters, and skip and take of 0, then
        // narrowed in memory to the kept ids.
        var rows = (await _list.ListAsync(new WorkDefinitionListFilter(), [], 0, 0)).Items.Where(r => running.Contains(r.Id));
        return rows.Select(r => _mapper.Map<T>(r)).ToList();
    }
}
