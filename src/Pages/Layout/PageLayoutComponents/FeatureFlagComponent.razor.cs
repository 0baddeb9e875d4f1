/*
 * Renders its child content only when IFeatureManager reports the named flag as enabled. The flag
 * is checked once during initialization. An empty or null FlagName skips the check and leaves the
 * field false, so nothing renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.FeatureManagement;
using System.Threading.Tasks;

namespace Master.Pages.Layout.PageLayoutComponents;

public partial class FeatureFlagComponent : ComponentBase
{
    private bool _featureIsEnabled = false;
    
    [Parameter]
    public RenderFragment ChildContent { get; set; }
    
    [Parameter]
    public string FlagName { get; set; }

    [Inject]
    private IFeatureManager FeatureManager { get; set; }

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; }
    
    protected override async Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(FlagName))
        {
            return;
        }

        // Evaluated only in OnInitializedAsync. A later change to FlagName or to the flag's value
        // shows only after the component is created again.
        _featureIsEnabled = await FeatureManager.IsEnabledAsync(FlagName);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_featureIsEnabled)
        {
            // ChildContent is added as is. Nothing else is ever rendered, so a disabled flag
            // leaves no wrapper element.
            builder.AddContent(0, ChildContent);
        }
    }
}
