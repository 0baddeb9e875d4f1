/*
 * Cancel view model that reuses every base field without additions.
 */
namespace Master.ViewModels.DataQueueItems
{
    public class DataQueueItemViewModelCancel : DataQueueItemViewModelBase
    { }
}
