namespace EVVIVIO.RPA.Contracts.SignalR.Model.AgentHub.Response;

public class DataQueueItemCloneHubResponse
{
    public long NewDataQueueItemId { get; set; }
}
