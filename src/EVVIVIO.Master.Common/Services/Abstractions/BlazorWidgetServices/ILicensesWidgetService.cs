using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.Extensions.Localization;

namespace EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;

public interface ILicensesWidgetService
{
    /// <summary>
    /// Localizes the labels of the data; set by the page before loading.
    /// </summary>
    IStringLocalizer Localizer { get; set; }

    Task<IEnumerable<MonitoringDataItem>> GetLicensesCurrentStateDataAsync(CancellationToken cancellationToken);
}
