/*
 * Abstract Blazor base for parameter editors that gives each subclass an injected shared-resource
 * localizer and the WorkflowModal cascaded down to it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

using Master.Pages.Workflows.Components.Modal;
using Master.Shared;

namespace Master.Pages.Workflows.Components.Blocks.Parameters;

public abstract class ParameterComponentBase : ComponentBase
{
    [Inject]
    protected IStringLocalizer<SharedResource> Localizer { get; set; } = null!;
    
    [CascadingParameter]
    public WorkflowModal? ParentComponent { get; set; }
}
