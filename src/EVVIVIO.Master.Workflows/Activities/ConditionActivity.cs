namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Names the Condition activity type; the designer keys activities by this type's full name.
/// </summary>
public sealed class ConditionActivity;
