namespace EVVIVIO.Master.Workflows.Activities.Gateways;

/// <summary>
/// Names the sync gateway type; the designer keys activities by this type's full name.
/// </summary>
public sealed class SyncGateway;
