/*
 * Update payload with the same fields as the create request.
 */
namespace Master.Models.EventHandling.Request;

public sealed class EventTypeUpdateRequest : CustomEventTypeApiModel;
