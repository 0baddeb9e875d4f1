/*
 * Delete view for a queue that adds an error message and a dependent subscription map, which is
 * empty by default.
 */
using System.Collections.Generic;

namespace Master.ViewModels.DataQueues
{
    public class DataQueueViewModelDelete : DataQueueViewModel
    {
        public string ErrorMessage { get; set; }
        public Dictionary<long, string> DependentSubscriptions { get; set; } = new Dictionary<long, string>();
    }
}
