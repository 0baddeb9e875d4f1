namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// Model of a list page: the name of the list its table loads.
/// </summary>
public class IndexViewModel
{
    public string ControllerName { get; set; }
}
