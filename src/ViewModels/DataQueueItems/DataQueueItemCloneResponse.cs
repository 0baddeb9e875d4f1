namespace Master.ViewModels.DataQueueItems
{
    /// <summary>
    /// Outcome for one data queue item of a clone or cancel request.
    /// </summary>
    public class DataQueueItemCloneResponse
    {
        public long Id { get; set; }

        public bool OperationSucceeded { get; set; }

        public string? ErrorMessage { get; set; }
    }
}
