/*
 * A batch of log messages; the list stays null until assigned.
 */
namespace Master.Models.HubModels.Logs
{
    public class LogsBatch
    {
        public List<LogMessage> LogMessages { get; set; }
    }
}
