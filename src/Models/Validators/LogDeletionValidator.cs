/*
 * Decides whether a log deletion may start: IsValidAsync returns true only when the background
 * process service returns no new process for the LogDelete action, so a request is refused while
 * the service still returns one.
 */
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Models.Validators
{
    public class LogDeletionValidator
    {
        private readonly IBackgroundProcessService _backgroundProcessService;


        public LogDeletionValidator(IBackgroundProcessService backgroundProcessService)
        {
            _backgroundProcessService = backgroundProcessService;
        }

        public async Task<bool> IsValidAsync()
        {
            var deleteLogsProcess = await _backgroundProcessService.GetNewProcessAsync(BackgroundAction.LogDelete);

            return deleteLogsProcess is null;
        }
    }
}
