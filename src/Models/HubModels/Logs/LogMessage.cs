/*
 * One log line: its timestamp, level text and message text.
 */
namespace Master.Models.HubModels.Logs
{
    public class LogMessage
    {
        public DateTime Date { get; set; }
        public string Level { get; set; }
        public string Message { get; set; }
    }
}
