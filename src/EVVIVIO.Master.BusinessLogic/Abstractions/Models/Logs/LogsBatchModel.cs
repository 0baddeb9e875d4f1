/*
 * A batch of log messages for one agent, starting as an empty list.
 */
namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Logs;

public class LogsBatchModel
{
    public long AgentId { get; set; }

    public List<LogMessageModel> LogMessages { get; set; } = [];
}
