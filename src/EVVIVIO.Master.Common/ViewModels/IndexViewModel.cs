using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// Model of a list page: the name of the list its table loads.
/// </summary>
public class IndexViewModel
{
    public string ControllerName { get; set; }

    /// <summary>
    /// The period of successful rows the list shows, from the user's table settings.
    /// </summary>
    public PeriodExt? SuccessPeriod { get; set; }

    /// <summary>
    /// The list may reload its rows by itself.
    /// </summary>
    public bool AllowsAutoRefresh { get; set; }
}
