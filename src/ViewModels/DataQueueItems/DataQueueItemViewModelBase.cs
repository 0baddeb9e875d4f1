/*
 * Shared form fields for a queue item: its queue id, data, status, priority, dates, comment,
 * reference and SlaTotal. The cancel and clone views reuse it unchanged.
 */
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using System;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels.DataQueueItems
{
    public class DataQueueItemViewModelBase
    {
        public long Id { get; set; }
        public long DataQueueId { get; set; }
        public string InputData { get; set; }
        public string Table { get; set; }

        /// <summary>
        /// Display names come from nameof, so each label name equals the property name.
        /// </summary>
        [Display(Name = nameof(Data))]
        public string Data { get; set; }
        public QueueItemStatus Status { get; set; }

        [Display(Name = nameof(Priority))]
        public int Priority { get; set; }

        [Display(Name = nameof(PostponeDate))]
        public DateTime? PostponeDate { get; set; }

        [Display(Name = nameof(DeadlineDate))]
        public DateTime? DeadlineDate { get; set; }

        /// <summary>
        /// Comment and Reference each accept at most 2048 characters, and null passes because
        /// neither is Required.
        /// </summary>
        [MaxLength(2048)]
        [Display(Name = nameof(Comment))]
        public string Comment { get; set; }

        [Display(Name = nameof(Reference))]
        [MaxLength(2048)]
        public string Reference { get; set; }

        public int? SlaTotal { get; set; }
    }
}
