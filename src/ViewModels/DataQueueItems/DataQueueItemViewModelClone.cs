/*
 * Clone view model that adds nothing to the shared queue item fields.
 */
namespace Master.ViewModels.DataQueueItems
{
    public class DataQueueItemViewModelClone : DataQueueItemViewModelBase
    { }
}
