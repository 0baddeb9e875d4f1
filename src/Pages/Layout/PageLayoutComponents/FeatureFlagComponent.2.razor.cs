/*
 * Renders its child content only when the feature manager reports the flag named by FlagName as
 * enabled. The flag is checked once during initialization. Nothing shows before that check
 * completes, or at all when FlagName is null or empty.
 */
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.FeatureManagement;
using Microsoft.Extensions.Hosting;

namespace Master.Pages.Layout.PageLayoutComponents;

public class FeatureFlagComponent : ComponentBase
{
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public string FlagName { get; set; }

    [Inject] private IFeatureManager FeatureManager { get; set; }
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; }

    /// <summary>
    /// Starts false, so the first render, which can run before the awaited check finishes, outputs
    /// nothing.
    /// </summary>
    private bool _featureIsEnabled = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_featureIsEnabled)
        {
            builder.AddContent(0, ChildContent);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(FlagName))
        {
            return;
        }
        // When this await completes, ComponentBase renders again, and the child content then
        // appears if the flag is on.
        _featureIsEnabled = await FeatureManager.IsEnabledAsync(FlagName);
    }
}
