using Microsoft.AspNetCore.Mvc.Rendering;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface ISelectListService
{
    /// <summary>
    /// The hosts as select list items (id as value, name as text).
    /// </summary>
    Task<List<SelectListItem>> ListHosts();
}
