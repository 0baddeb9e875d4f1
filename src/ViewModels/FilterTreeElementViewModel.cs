using Microsoft.AspNetCore.Mvc.Localization;

namespace Master.ViewModels;

/// <summary>
/// A filter with its localized title and its narrower filters, as a list page shows them.
/// </summary>
public class FilterTreeElementViewModel<T> where T : IFilterTreeElement<T>
{
    public FilterTreeElementViewModel(T value, IHtmlLocalizer localizer)
    {
        Value = value;
        Title = localizer[value.Title].Value;
        Childs = value.Childs.Select(child => new FilterTreeElementViewModel<T>(child, localizer)).ToList();
    }

    public T Value { get; }

    public string Title { get; }

    public List<FilterTreeElementViewModel<T>> Childs { get; }
}
