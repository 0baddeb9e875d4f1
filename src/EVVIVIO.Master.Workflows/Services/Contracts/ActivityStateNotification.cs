using EVVIVIO.Master.Workflows.Contracts.Models;

namespace EVVIVIO.Master.Workflows.Services.Contracts;

public record ActivityStateNotification(Guid ActivityId, ActivityStatuses Status, bool IsCurrent);
