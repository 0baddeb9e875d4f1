/*
 * Prepares attributes for derived components: hx-swap-oob="true" when SwapOob is set, otherwise
 * hx-swap="outerHTML".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.WorkItems.Components;

public class OobSwappableComponent : ComponentBase
{
    protected Dictionary<string, object> SwapModeAttributes { get; } = new();

    [Parameter]
    public bool SwapOob { get; set; }

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; }

    /// <summary>
    /// Runs once per instance, so later changes to SwapOob do not change the attributes.
    /// </summary>
    protected override void OnInitialized()
    {
        if (SwapOob)
        {
            SwapModeAttributes.Add("hx-swap-oob", "true");
        }
        else
        {
            SwapModeAttributes.Add("hx-swap", "outerHTML");
        }
    }
}
