/*
 * Carries a custom event type through the API with DataAnnotations length and required limits.
 * DataSchema is only required to be present, and nothing here parses it as JSON.
 */
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using System.ComponentModel.DataAnnotations;

namespace Master.Models.EventHandling
{
    public class CustomEventTypeApiModel
    {
        [Required]
        [MaxLength(200)]
        public string Name { get; set; } = string.Empty;

        [Required]
        [MaxLength(500)]
        public string DisplayName { get; set; } = string.Empty;

        [MaxLength(2000)]
        public string? Description { get; set; }

        /// <summary>
        /// Required never fails on a non-nullable enum, because a missing value binds as the enum's
        /// default.
        /// </summary>
        [Required]
        public EventCategory Category { get; set; }

        [Required]
        public string DataSchema { get; set; } = string.Empty; // JSON строка

        public bool IsActive { get; set; } = true;

        public long? AccessGroupId { get; set; }
    }
}
