/*
 * Create payload that adds no fields to the shared custom event type model.
 */
namespace Master.Models.EventHandling.Request;

public sealed class EventTypeCreateRequest : CustomEventTypeApiModel;
