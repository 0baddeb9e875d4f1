namespace Master.ViewModels.DataQueueItems
{
    /// <summary>
    /// One data queue item picked in the list to be cloned.
    /// </summary>
    public class DataQueueItemCloneRequest
    {
        public long Id { get; set; }
    }
}
