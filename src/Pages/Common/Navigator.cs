/*
 * Turns the page, action and entityId query values into a path under the app base address and
 * navigates there during initialization.
 */
namespace Master.Pages.Common;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

[Route("/Navigator")]
public class Navigator : ComponentBase
{
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; }

    [SupplyParameterFromQuery(Name = "page")] public string Page { get; set; } = "";
    [SupplyParameterFromQuery(Name = "action")] public string Action { get; set; } = "";
    [SupplyParameterFromQuery(Name = "entityId")] public string Id { get; set; } = "";

    protected override void OnInitialized()
    {
        var baseUri = new Uri(NavigationManager.BaseUri);
        if (!Uri.TryCreate(baseUri, $"{Page}/{Action}/{Id}", out var target)
            || Uri.Compare(target, baseUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0)
        {
            target = baseUri;
        }

        NavigationManager.NavigateTo(target.AbsoluteUri);
    }
}
