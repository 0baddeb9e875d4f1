using Microsoft.Extensions.Logging;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Logs;

public class LogMessageModel
{
    public LogLevel Level { get; set; }
}
