/*
 * Backs the add and edit form for an event type. AccessGroupsList holds the select options for
 * AccessGroupId, and DataSchema starts as "{}", an empty JSON object.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.Models.EventHandling
{
    /// <summary>
    /// Модель для формы добавления/редактирования типа события
    /// </summary>
    public class EventTypeInputModel
    {
        public long Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public string? Description { get; set; }

        /// <summary>
        /// Defaults to false, unlike IsActive on CustomEventTypeApiModel, which defaults to true.
        /// </summary>
        public bool IsActive { get; set; }

        public long? AccessGroupId { get; set; }
        
        public List<SelectListItem> AccessGroupsList { get; set; } = [];

        public string DataSchema { get; set; } = "{}";
    }
}
