/*
 * Event to emit: required data text and optional metadata.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.Models.EventHandling.Request;

public sealed class EventEmitRequest
{
    /// <summary>
    /// The empty default fails this check when no data is sent.
    /// </summary>
    [Required]
    public string EventData { get; set; } = string.Empty;
    public string? Metadata { get; set; }
}
