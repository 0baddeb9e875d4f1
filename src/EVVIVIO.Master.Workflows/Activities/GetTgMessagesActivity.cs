namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Names the GetTgMessages activity type; the designer keys activities by this type's full name.
/// </summary>
public sealed class GetTgMessagesActivity;
