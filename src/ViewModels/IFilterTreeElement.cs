namespace Master.ViewModels;

/// <summary>
/// A filter of a list page that holds narrower filters.
/// </summary>
public interface IFilterTreeElement<T>
{
    /// <summary>
    /// Resource key of the filter's title.
    /// </summary>
    string Title { get; }

    IReadOnlyList<T> Childs { get; }
}
