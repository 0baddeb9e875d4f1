using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkParameters;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// The parameters of a work definition the user sees, as work item parameters (a bound RPA
/// parameter gives its value, else the value is the user's input), by name.
/// </summary>
public class WorkParameterListService : IWorkParameterListService
{
    private readonly IMasterDatabaseFactory _factory;
    private readonly IMasterUser _user;
    private readonly IMapper _mapper;

    public WorkParameterListService(IMasterDatabaseFactory factory, IMasterUser user, IMapper mapper)
    {
        _factory = factory;
        _user = user;
        _mapper = mapper;
    }

    public async Task<ListItemsResult<WorkItemParameter>> ListByIdAsync(long id)
    {
        var definition = await _factory.GetByIdAsync<WorkDefinition>(id, user: _user);
        var parameters = definition == null
            ? []
            : await _factory.QueryAsync<WorkDefinitionParameter>(q => q.Where(p => p.WorkDefinitionId == id).OrderBy(p => p.Name).ThenBy(p => p.Id).ToListAsync(),
                q => q.Include(p => p.RpaParameter));
        var items = parameters.Select(_mapper.Map<WorkItemParameter>).ToList();
        return new ListItemsResult<WorkItemParameter> { Items = items, Total = items.Count };
    }
}
