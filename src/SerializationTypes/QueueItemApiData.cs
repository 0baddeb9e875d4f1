/*
 * Describes one queue item as the API exchanges it: id, status and timestamps, payload strings,
 * priority, postpone and deadline dates, reference and comment, error type and details, retry
 * counters, durations and SLA data. Nullable members such as ProcessEndTime, ErrorType and the
 * retry fields can be absent. Priority, SlaTotalFailed and MaxQueueRetries always carry a value,
 * defaulting to 0 or false.
 */
using Master.Models.Enums;
using System;

namespace Master.SerializationTypes
{
    public class QueueItemApiData
    {
        public int Id { get; set; }

        public QueueItemStatus Status { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime? ProcessEndTime { get; set; }

        public string Data { get; set; }

        public int Priority { get; set; }

        public DateTime? PostponeDate { get; set; }

        public DateTime? DeadlineDate { get; set; }

        public string Comment { get; set; }

        public string Reference { get; set; }

        public QueueItemErrorType? ErrorType { get; set; }

        public string ErrorComment { get; set; }

        public string ErrorDetails { get; set; }

        public int? CurrentRetryNumber { get; set; }

        public DateTime? LastRetryTime { get; set; }

        public DateTime? ProcessStartTime { get; set; }

        public string InputData { get; set; }

        public string OutputData { get; set; }

        public string Table { get; set; }

        public double? DurationTotal { get; set; }

        public double? DurationProcess { get; set; }

        public int? SlaTotal { get; set; }

        public bool SlaTotalFailed { get; set; }

        public int MaxQueueRetries { get; set; }
    }
}
