using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.RPA.Contracts.SignalR.Model.AgentHub.Request;
using FluentValidation;

namespace Master.Hubs.Validators;

/// <summary>
/// The rules of the V2 API clone request, for the clone an agent asks through the agent hub.
/// </summary>
public class DataQueueItemCloneHubRequestValidator : AbstractValidator<DataQueueItemCloneHubRequest>
{
    public DataQueueItemCloneHubRequestValidator()
    {
        RuleFor(m => m.Data).Must(d => d != string.Empty);
        RuleFor(m => m.Comment).MaximumLength(2048);
        RuleFor(m => m.Reference).MaximumLength(2048);
        RuleFor(m => m.Status).Must(s => s is null || Enum.IsDefined(typeof(QueueItemStatus), s.Value));
        RuleFor(m => m.Priority).Must(p => p is null || Enum.IsDefined(typeof(QueueItemPriority), p.Value));
        RuleFor(m => m.SlaTotal).GreaterThanOrEqualTo(0);
    }
}
