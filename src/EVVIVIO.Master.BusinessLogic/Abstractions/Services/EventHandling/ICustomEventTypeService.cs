/*
 * Manages custom event types by id. A lookup yields null when none exists, creation takes a
 * separate input model and returns the stored one, and update and delete return nothing.
 */
using EVVIVIO.Master.EventHandling.Abstractions.Models;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;

/// <summary>
/// Custom (external) event types.
/// </summary>
public interface ICustomEventTypeService
{
    Task<CustomEventTypeModel?> GetByIdAsync(long id);

    Task<CustomEventTypeModel> CreateAsync(CustomEventTypeModelNew model);

    Task UpdateAsync(CustomEventTypeModel model);

    Task DeleteAsync(long id);
}
