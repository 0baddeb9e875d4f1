using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;

public interface IWorkDefinitionsStripeWidgetService
{
    /// <summary>
    /// Localizer of the widget, for the legend texts.
    /// </summary>
    IStringLocalizer Localizer { get; set; }

    /// <summary>
    /// The work definitions the widget can show, as its primary parameter choices.
    /// </summary>
    Task<ParameterList> GetWorkDefinitionListAsync(CancellationToken cancellationToken);

    Task<IEnumerable<MonitoringDataItem>> GetWorkDefinitionsStatDataAsync(DatePeriod period, long primaryParameter, CancellationToken cancellationToken);
}
