/*
 * Parameters for a stacked bar of monitoring values, with a label for the element total and a
 * computed sum of all item values.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Master.Shared;

namespace Master.Pages.MonitoringComponents
{
    public partial class StackedBarComponent
    {
        [Inject]
        private IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

        /// <summary>
        /// Monitoring data List Model
        /// </summary>
        [Parameter]
        public IEnumerable<MonitoringDataItem>? Data { get; set; }

        /// <summary>
        /// elements count
        /// </summary>
        [Parameter]
        public string? TotalElementsLabel { get; set; } = "a nubmer of elements";

        /// <summary>
        /// Recomputed on every read; null Data gives 0 through the null-coalescing operator, and an
        /// empty sequence also sums to 0.
        /// </summary>
        private int DataSum => Data?.Sum(d => d.Value) ?? 0;
    }
}
