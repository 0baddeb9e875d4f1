/*
 * Flat view of one queue item: its data, status, priority, retry count, dates, comments, error
 * details and attached files.
 */
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using System;
using System.Collections.Generic;

namespace Master.ViewModels.DataQueueItems
{
    public class DataQueueItemViewModel
    {
        public int Id { get; set; }

        public string Table { get; set; }
        public string Data { get; set; }
        public string InputData { get; set; }
        public string OutputData { get; set; }
        public QueueItemStatus Status { get; set; }
        public int Priority { get; set; }
        public string Reference { get; set; }
        public int? CurrentRetryNumber { get; set; }
        public DateTime? DeadlineDate { get; set; }
        public DateTime? PostponeDate { get; set; }
        /// <summary>
        /// CreationTime is not nullable, so when never set it reads as DateTime.MinValue rather
        /// than null, unlike the other dates.
        /// </summary>
        public DateTime CreationTime { get; set; }
        public DateTime? ProcessEndTime { get; set; }
        public string Comment { get; set; }
        public QueueItemErrorType? ErrorType { get; set; }
        public string ErrorComment { get; set; }
        /// <summary>
        /// Not initialized, so it is null until assigned.
        /// </summary>
        public List<AttachmentFileViewModel> AttachmentFiles { get; set; }
    }
}
