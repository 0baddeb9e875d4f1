namespace Master.ViewModels.DataQueueItems
{
    /// <summary>
    /// Outcome for one data queue item of a cancel request.
    /// </summary>
    public class DataQueueItemOperationResponse
    {
        public long Id { get; set; }

        public bool OperationSucceeded { get; set; }
    }
}
