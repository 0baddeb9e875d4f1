namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Names the Counter activity type; the designer keys activities by this type's full name.
/// </summary>
public sealed class CounterActivity;
