using EVVIVIO.Master.BusinessLogic.Abstractions.Models;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Reads the answers to confirmation mails sent by waiting workflows.
/// </summary>
public interface IConfirmationService
{
    /// <summary>
    /// The answers that have arrived for the given waiting activities.
    /// </summary>
    Task<List<ConfirmationResponse>> GetConfirmationResponsesAsync(List<ConfirmationPathRequest> requests);
}
