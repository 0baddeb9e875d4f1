namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Names the GetQueueElement activity type; the designer keys activities by this type's full name.
/// </summary>
public sealed class GetQueueElementActivity;
