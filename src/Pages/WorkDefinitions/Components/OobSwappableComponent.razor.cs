/*
 * Sets up the htmx swap attributes that derived components can read from SwapModeAttributes:
 * out-of-band swapping when SwapOob is set, otherwise outer-HTML replacement.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Master.Pages.WorkDefinitions.Components;

public class OobSwappableComponent : ComponentBase
{
    protected Dictionary<string, object> SwapModeAttributes { get; } = [];

    [Parameter]
    public bool SwapOob { get; set; }

    /// <summary>
    /// Runs once per instance, so later SwapOob changes are not reflected.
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
