using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Filters;

/// <summary>
/// Per-request list state of a page: sorting, page number and saved filter set from the page cookies,
/// the client's time zone offset in hours and the menu state.
/// </summary>
public class RequestSettings
{
    public string SortColumnName { get; set; }

    public SortType SortType { get; set; }

    public int PageNumber { get; set; }

    public FilterSet FilterSet { get; set; }

    public int ClientTimeZoneOffset { get; set; }

    public bool IsMenuCollapsed { get; set; }
}
