namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// Model of a list page together with the rows it starts with; list tables load their rows afterwards
/// from the controller's List action.
/// </summary>
public class IndexViewModel<T> : IndexViewModel
    where T : class
{
    public IQueryable<T> ModelItems { get; set; }
}
