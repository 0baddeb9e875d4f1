using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// The quick filters and the custom filter fields a list offers.
/// </summary>
public class FilterSettingsViewModel(List<FilterElements> fastFilters, List<FilterFieldDefinitionModel> customFilters)
{
    public List<FilterElements> FastFilters { get; } = fastFilters;

    public List<FilterFieldDefinitionModel> CustomFilters { get; } = customFilters;
}
