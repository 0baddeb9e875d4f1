/*
 * A Blazor component whose code only injects a file version provider.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.LabelPickerRow;

public class LabelPickerRow : ComponentBase
{
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = default!;
}
