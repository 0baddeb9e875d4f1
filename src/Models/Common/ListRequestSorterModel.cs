/*
 * Holds a sort direction and an optional field name for list requests.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Models.Common;

public sealed class ListRequestSorterModel
{
    public SortType Dir { get; set; }

    public string? Field { get; set; }
}
