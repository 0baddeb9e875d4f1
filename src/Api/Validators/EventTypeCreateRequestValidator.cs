/*
 * Validates requests that create or update an event type, with the same rules in both validators.
 * Name must be non-empty, at most 200 characters and made of ASCII letters, digits and
 * underscores. DisplayName is required, Description is optional, and Category must be a defined
 * enum value. DataSchema must be non-empty text that parses as JSON.
 */
using System.Text.Json;
using FluentValidation;
using Master.Models.EventHandling.Request;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;

namespace Master.Api.Validators;

/// <summary>
/// Validator for EventTypeCreateRequest
/// Ensures data integrity for event type creation
/// </summary>
public class EventTypeCreateRequestValidator : AbstractValidator<EventTypeCreateRequest>
{
    public EventTypeCreateRequestValidator()
    {
        // The pattern allows only ASCII letters, digits and underscore, so "order_created" passes
        // while "order-created" or "Order Created" fail on the hyphen or the space.
        RuleFor(x => x.Name)
            .NotEmpty().WithMessage("Name is required")
            .MaximumLength(200).WithMessage("Name must not exceed 200 characters")
            .Matches(@"^[a-zA-Z0-9_]+$")
            .WithMessage("Name must contain only alphanumeric characters and underscores");

        RuleFor(x => x.DisplayName)
            .NotEmpty().WithMessage("DisplayName is required")
            .MaximumLength(500).WithMessage("DisplayName must not exceed 500 characters");

        // Description is optional, so the length limit is checked only when a value is present.
        RuleFor(x => x.Description)
            .MaximumLength(2000).WithMessage("Description must not exceed 2000 characters")
            .When(x => !string.IsNullOrEmpty(x.Description));

        // IsInEnum rejects numeric values that map to no declared EventCategory member, such as an
        // out-of-range number in the payload.
        RuleFor(x => x.Category)
            .IsInEnum().WithMessage("Invalid EventCategory");

        // BeValidJsonSchema checks only that the text is well-formed JSON, not that it follows
        // JSON Schema rules, so "42" or "[1,2]" also pass.
        RuleFor(x => x.DataSchema)
            .NotEmpty().WithMessage("DataSchema is required")
            .Must(BeValidJsonSchema).WithMessage("DataSchema must be a valid JSON Schema");
    }

    /// <summary>
    /// Validates that the schema is a valid JSON document
    /// </summary>
    private static bool BeValidJsonSchema(string schema)
    {
        if (string.IsNullOrWhiteSpace(schema))
            return false;

        // The parsed document is discarded; the parse runs only to see whether it throws.
        try
        {
            JsonDocument.Parse(schema);
            return true;
        }
        catch
        {
            return false;
        }
    }
}

/// <summary>
/// Validator for EventTypeUpdateRequest
/// Ensures data integrity for event type updates
/// </summary>
public class EventTypeUpdateRequestValidator : AbstractValidator<EventTypeUpdateRequest>
{
    /// <summary>
    /// These rules repeat the create validator, so a change to one rule set has to be made in both
    /// classes.
    /// </summary>
    public EventTypeUpdateRequestValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty().WithMessage("Name is required")
            .MaximumLength(200).WithMessage("Name must not exceed 200 characters")
            .Matches(@"^[a-zA-Z0-9_]+$")
            .WithMessage("Name must contain only alphanumeric characters and underscores");

        RuleFor(x => x.DisplayName)
            .NotEmpty().WithMessage("DisplayName is required")
            .MaximumLength(500).WithMessage("DisplayName must not exceed 500 characters");

        RuleFor(x => x.Description)
            .MaximumLength(2000).WithMessage("Description must not exceed 2000 characters")
            .When(x => !string.IsNullOrEmpty(x.Description));

        RuleFor(x => x.Category)
            .IsInEnum().WithMessage("Invalid EventCategory");

        RuleFor(x => x.DataSchema)
            .NotEmpty().WithMessage("DataSchema is required")
            .Must(BeValidJsonSchema).WithMessage("DataSchema must be a valid JSON Schema");
    }

    /// <summary>
    /// Validates that the schema is a valid JSON document
    /// </summary>
    private static bool BeValidJsonSchema(string schema)
    {
        if (string.IsNullOrWhiteSpace(schema))
            return false;

        try
        {
            JsonDocument.Parse(schema);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
