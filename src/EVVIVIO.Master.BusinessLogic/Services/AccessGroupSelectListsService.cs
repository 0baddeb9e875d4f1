/*
 * Serves the option lists of the work definition form: RPA parameters ordered by key, and work
 * queues, projects and agent groups ordered by name. Every query passes the current user to the
 * database factory, so the lists reflect what that user may see. Agent groups are also loaded with
 * their access groups and agents, which the form uses to narrow its choices to the selected access
 * group.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The choices of the work definition form, as the current user may see them; the form narrows
/// them to the access group selected.
/// </summary>
public class AccessGroupSelectListsService : IAccessGroupSelectListsService
{
    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IMasterUser _user;

    public AccessGroupSelectListsService(IMasterDatabaseFactory databaseFactory, IMasterUser user)
    {
        _databaseFactory = databaseFactory;
        _user = user;
    }

    public Task<List<RpaParameter>> GetRpaParametersAsync() =>
        _databaseFactory.QueryAsync<RpaParameter>(q => q.OrderBy(p => p.Key).ToListAsync(), user: _user);

    public Task<List<WorkQueue>> GetWorkQueuesAsync() =>
        _databaseFactory.QueryAsync<WorkQueue>(q => q.OrderBy(w => w.Name).ToListAsync(), user: _user);

    public Task<List<RpaProject>> GetProjectsAsync() =>
        _databaseFactory.QueryAsync<RpaProject>(q => q.OrderBy(p => p.Name).ToListAsync(), user: _user);

    public Task<List<AgentGroup>> GetAgentGroupsAsync() =>
        _databaseFactory.QueryAsync<AgentGroup>(q => q.OrderBy(g => g.Name).ToListAsync(),
            q => q.Include(g => g.AccessGroups).Include(g => g.Agents), _user);
}
