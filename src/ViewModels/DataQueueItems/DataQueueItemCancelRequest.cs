namespace Master.ViewModels.DataQueueItems
{
    /// <summary>
    /// One data queue item picked in the list to be cancelled; the list says whether its status allows it.
    /// </summary>
    public class DataQueueItemCancelRequest
    {
        public long Id { get; set; }

        public bool IsCanBeCanceled { get; set; }
    }
}
