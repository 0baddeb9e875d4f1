using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkParameters;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IWorkParameterListService
{
    /// <summary>
    /// The parameters of the work definition with this id.
    /// </summary>
    Task<ListItemsResult<WorkItemParameter>> ListByIdAsync(long id);
}
