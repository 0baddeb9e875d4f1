/*
 * Checks that an event emit request carries JSON event data and, when metadata is given, that the
 * metadata is JSON too; both rules share one parse-based check.
 */
using FluentValidation;
using Master.Models.EventHandling.Request;
using System.Text.Json;

namespace Master.Api.Validators
{
    public class EventEmitRequestValidator : AbstractValidator<EventEmitRequest>
    {
        public EventEmitRequestValidator()
        {
            RuleFor(x => x.EventData)
                .NotEmpty()
                    .WithMessage("EventData is required")
                .Must(BeValidJson)
                    .WithMessage("EventData must be a valid JSON");

            // Null or empty metadata skips the JSON check, so metadata is optional.
            RuleFor(x => x.Metadata)
                .Must(BeValidJson)
                    .WithMessage("Metadata must be a valid JSON")
                .When(x => !string.IsNullOrEmpty(x.Metadata));
        }

        /// <summary>
        /// Returns false for blank input before parsing, and treats any exception thrown by the
        /// parser as invalid JSON rather than letting it propagate.
        /// </summary>
        private static bool BeValidJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }
            try
            {
                JsonDocument.Parse(json);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
