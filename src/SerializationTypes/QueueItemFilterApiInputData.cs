/*
 * Filter for querying a named queue: an item cap, statuses as one string, a creation date range,
 * priority, reference and comment text, error type and error comment, and a skip count. Nullable
 * fields can be left unset, and UseReferenceStartsWith is an optional flag that sits beside
 * Reference.
 */
using Master.Models.Enums;
using System;

namespace Master.SerializationTypes
{
    public class QueueItemFilterApiInputData
    {
        public string QueueName { get; set; }

        public int MaxItems { get; set; }

        public string Statuses { get; set; }

        public DateTime? CreationStartDate { get; set; }

        public DateTime? CreationEndDate { get; set; }

        public int? Priority { get; set; }

        public string Reference { get; set; }

        public string Comment { get; set; }

        public QueueItemErrorType? ErrorType { get; set; }

        public string ErrorComment { get; set; }

        public bool? UseReferenceStartsWith { get; set; }
        
        public int? SkipItems { get; set; }
    }
}
