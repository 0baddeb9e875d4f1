/*
 * Pairs an agent id with an exception, which stays null unless set.
 */
namespace Master.Models.AgentHubModels;

public class AgentHubConnectionCheckModel
{
    public long AgentId { get; set; }
    
    public Exception Exception { get; set; }
}
