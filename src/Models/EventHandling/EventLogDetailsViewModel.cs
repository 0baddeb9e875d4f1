/*
 * Holds one event log entry and its handler runs as display-ready values. Status, execution time
 * and payloads are plain strings here, where EventLogDetailsResponse uses enums and a TimeSpan,
 * and this class converts nothing itself.
 */
using System;
using System.Collections.Generic;

namespace Master.Models.EventHandling
{
    public class EventLogDetailsViewModel
    {
        public long Id { get; set; }
        public string EventTypeName { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public string StatusBadgeClass { get; set; } = string.Empty;
        public DateTime CreatedOn { get; set; }
        public DateTime? ProcessedDate { get; set; }
        /// <summary>
        /// Defaults to "{}", an empty JSON object, so an unset payload is still valid JSON text.
        /// </summary>
        public string EventDataFormatted { get; set; } = "{}";
        public string? MetadataFormatted { get; set; }
        public string? Error { get; set; }
        public string? RelatedEntityType { get; set; }
        public long? RelatedEntityId { get; set; }
        /// <summary>
        /// Starts empty, so an event with no handler runs yields an empty list rather than null.
        /// </summary>
        public List<HandlerLogViewModel> HandlerLogs { get; set; } = new();
    }

    public class HandlerLogViewModel
    {
        public string SubscriptionName { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public string StatusBadgeClass { get; set; } = string.Empty;
        public DateTime StartedDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        public string? ExecutionTime { get; set; }
        public string? Result { get; set; }
        public string? Error { get; set; }
        public int RetryCount { get; set; }
    }
}
