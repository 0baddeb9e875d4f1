/*
 * Blazor component that only holds an injected IFileVersionProvider and adds no markup of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.LabelPickerRow
{
    public class LabelPickerRow : ComponentBase
    {
        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }        
    }
}
