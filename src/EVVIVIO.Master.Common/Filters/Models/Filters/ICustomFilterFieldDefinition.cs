using EVVIVIO.Master.Common.ViewModels;

namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// The custom filter fields that one list offers, found by the list's name.
/// </summary>
public interface ICustomFilterFieldDefinition
{
    string ListName { get; }

    List<FilterFieldDefinitionModel> GetCustomFilterFields();
}
