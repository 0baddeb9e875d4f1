/*
 * Holds one settable RequestSettings value for callers to share.
 */
using EVVIVIO.Master.Common.Filters;

namespace Master.Services
{
    public class RequestSettingsService
    {
        public RequestSettings RequestSettings { get; set; }
    }
}
