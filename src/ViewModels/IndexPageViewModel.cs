using Master.Requests;

namespace Master.ViewModels;

/// <summary>
/// A list page: one page of rows, the filters it offers and the actions the user may run.
/// </summary>
public class IndexPageViewModel<TRow, TFilter>
{
    public IndexPageRequest Request { get; init; }

    public List<TRow> Items { get; init; } = [];

    public long Total { get; init; }

    public List<TFilter> Filters { get; set; } = [];

    public List<string> Actions { get; set; } = [];

    public string Title { get; set; }

    /// <summary>
    /// The action that adds an item; empty when the page offers none.
    /// </summary>
    public string AddAction { get; set; }

    public int PageCount => Request.PageSize > 0 ? (int)Math.Ceiling(Total / (double)Request.PageSize) : 1;

    /// <summary>
    /// Sets the page's texts and actions; keeps only the filters of <typeparamref name="TShown"/>.
    /// </summary>
    public IndexPageViewModel<TRow, TFilter> ResetViewProcess<TShown>(List<string> actions, Microsoft.AspNetCore.Mvc.Localization.IHtmlLocalizer localizer,
        string title, string addAction) where TShown : TFilter
    {
        Actions = actions;
        Title = localizer[title].Value;
        AddAction = addAction;
        Filters = Filters.Where(f => f is TShown).ToList();
        return this;
    }
}
