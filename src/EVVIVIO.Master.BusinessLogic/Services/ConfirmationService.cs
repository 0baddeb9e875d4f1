using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;

namespace EVVIVIO.Master.BusinessLogic.Services;

public class ConfirmationService : IConfirmationService
{
    /// <summary>
    /// Reading the answers needs the mail accounts' IMAP reading, which comes with the mail area.
    /// </summary>
    public Task<List<ConfirmationResponse>> GetConfirmationResponsesAsync(List<ConfirmationPathRequest> requests) => throw new NotImplementedException();
}
