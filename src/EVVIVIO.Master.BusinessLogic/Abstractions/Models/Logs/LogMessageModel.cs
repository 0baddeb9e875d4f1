/*
 * One log entry: its logging level, time, and message text, which is empty by default.
 */
using Microsoft.Extensions.Logging;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Logs;

public class LogMessageModel
{
    public LogLevel Level { get; set; }

    public DateTime Date { get; set; }

    public string Message { get; set; } = string.Empty;
}
