namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Names the RunWork activity type; the designer keys activities by this type's full name.
/// </summary>
public sealed class RunWorkActivity;
