/*
 * Supplies seven filter fields for the list keyed "IdpProcesses", labelled through the
 * IdpProcessesController localizer: a name, five file counts and a status.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class IdpProcessesCustomFilterFieldDefinition(IStringLocalizer<IdpProcessesController> localizer) : ICustomFilterFieldDefinition
{
    public string ListName => "IdpProcesses";

    /// <summary>
    /// The five count fields are plain numbers with no FilterElements value. Only Name and Status
    /// name an element; Status uses FilterValueTypes.Period with IdpProcessesSelectStatuses. A new
    /// list is built on every call.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields() =>
        new List<FilterFieldDefinitionModel>()
        {
            new(localizer["Name"], "Name", null, FilterValueTypes.Text, FilterElements.IdpProcessesName),
            new(localizer["TotalFilesCount"], "TotalFilesCount", null, FilterValueTypes.NumberType),
            new(localizer["NewFilesCount"], "NewFilesCount", null, FilterValueTypes.NumberType),
            new(localizer["FilesInWorkCount"], "FilesInWorkCount", null, FilterValueTypes.NumberType),
            new(localizer["FilesCompletedCount"], "FilesCompletedCount", null, FilterValueTypes.NumberType),
            new(localizer["FilesErrorCount"], "FilesErrorCount", null, FilterValueTypes.NumberType),
            new(localizer["Status"], "Status", null, FilterValueTypes.Period, FilterElements.IdpProcessesSelectStatuses)
        };
}
