using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

namespace EVVIVIO.Master.Workflows.Contracts.Models;

public record ActivityPort(ActivityPortAlignment Allignment, PortOutcomes Outcome);
