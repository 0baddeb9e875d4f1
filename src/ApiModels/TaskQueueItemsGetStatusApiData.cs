namespace Master.ApiModels
{
    /// <summary>
    /// Ids arrive as one string, not a list; its splitting format is decided by whoever parses it.
    /// </summary>
    public class TaskQueueItemsGetStatusApiData
    {
        /// <summary>
        /// Список Id записей в очереди заданий
        /// </summary>
        public string? Ids { get; set; }
    }
}
