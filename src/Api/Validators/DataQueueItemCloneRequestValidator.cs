/*
 * Validates a request to clone a data queue item: length caps on comment and reference, defined
 * enum values for status and priority, and a non-negative SLA total.
 */
using FluentValidation;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Contracts.Requests.V2.DataQueueItems;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;

namespace Master.Api.Validators;

public class DataQueueItemCloneRequestValidator : AbstractValidator<DataQueueItemCloneRequest>
{
    public DataQueueItemCloneRequestValidator()
    {
        // Only a zero-length string fails this check, so null or whitespace-only Data passes.
        RuleFor(m => m.Data).Must(d => d != string.Empty);
        RuleFor(m => m.Comment).MaximumLength(2048);
        RuleFor(m => m.Reference).MaximumLength(2048);
        RuleFor(m => m.Status).IsInEnum();
        RuleFor(m => m.Priority).IsInEnum();
        // Zero is accepted as an SLA total.
        RuleFor(m => m.SlaTotal).GreaterThanOrEqualTo(0);
    }
}
