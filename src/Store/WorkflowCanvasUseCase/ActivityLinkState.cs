/*
 * Stores an activity-to-link pairing as a store entity whose key is built from both ids, so the
 * pair identifies it.
 */
using Master.Store.Models;

namespace Master.Store.WorkflowCanvasUseCase;

public record ActivityLinkState : FluxorEntity<ActivityLinkStateKey>
{
    public ActivityLinkState(Guid activityId, Guid linkId) : base(new ActivityLinkStateKey(activityId, linkId))
    {
        ActivityId = activityId;
        LinkId = linkId;
    }

    public Guid ActivityId { get; set; }
    public Guid LinkId { get; set; }
}

/// <summary>
/// Record struct equality makes two keys with the same activity and link ids compare equal.
/// </summary>
public record struct ActivityLinkStateKey(Guid ActivityId, Guid LinkId);
