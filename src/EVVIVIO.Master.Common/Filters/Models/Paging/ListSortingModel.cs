using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Filters.Models.Paging;

/// <summary>
/// One sort instruction of a list request: the field to sort by and the direction.
/// </summary>
public class ListSortingModel
{
    public string Field { get; set; }

    public SortType Dir { get; set; }
}
