using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.IDP.Core.SerializationTypes;
using EVVIVIO.Master.IDP.Core.ViewModels;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// IDP processes (a template applied to the documents sent to a named process).
/// </summary>
public interface IIdpProcessesService
{
    Task<IdpProcessInputModel> BuildProcessInputModel(long processId);

    Task<List<IdpQueueItemViewModel>> BuildQueueItemDetailsViewModel(long processId);

    Task<List<SelectListItem>> GetTemplatesSelectList();

    /// <summary>
    /// Creates the process; returns the resource key of the message to show (empty on success).
    /// </summary>
    Task<string> CreateProcess(IdpProcessInputModel model);

    /// <summary>
    /// Saves the process; returns the resource key of the message to show (empty on success).
    /// </summary>
    Task<string> UpdateProcess(IdpProcessInputModel model);

    Task DeleteProcess(long processId);

    Task SetStatus(long processId, IdpProcessStatus status);

    Task<long?> GetProcessIdByName(string processName);

    Task<ImageProcessingOptions?> GetImageProcessingOptionsByTemplateId(long templateId);
}
