/*
 * Create form for a queue, with the same fields as DataQueueViewModel.
 */
namespace Master.ViewModels.DataQueues
{
    public class DataQueueViewModelCreate : DataQueueViewModel
    {
    }
}
