/*
 * Edit form for a queue, with no fields beyond the base.
 */
namespace Master.ViewModels.DataQueues
{
    public class DataQueueViewModelEdit : DataQueueViewModel
    { }
}
