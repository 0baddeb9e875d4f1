/*
 * Reports the outcome for the queue item with this Id: a success flag, an optional error type, an
 * error comment and details, and output data.
 */
using Master.Models.Enums;

namespace Master.SerializationTypes
{
    public class QueueItemConfirmApiInputData
    {
        public int Id { get; set; }

        public bool IsSuccess { get; set; }

        public string ErrorComment { get; set; }

        public QueueItemErrorType? ErrorType { get; set; }

        public string ErrorDetails { get; set; }

        public string OutputData { get; set; }
    }
}
