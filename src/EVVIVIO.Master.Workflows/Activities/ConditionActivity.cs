/*
 * Workflow activity that checks every condition parameter of its block against the run's results
 * and reports whether all of them hold. Each condition pairs an earlier activity's result, an
 * operator and a comparison value. The run resolves the result and the value, then Holds compares
 * them. The comparison is decimal when both sides parse as numbers and ordinal text otherwise.
 */
using System.Globalization;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;
using EVVIVIO.Master.Workflows.Core.Engine;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Goes on over its right port when all its conditions hold, else over its left (Failure) port:
/// the conditional block draws its side ports only. A condition compares a result of an earlier
/// activity with a value; numbers compare as numbers.
/// </summary>
public sealed class ConditionActivity : IActivity
{
    /// <summary>
    /// The default condition starts with no result chosen and Equal as its operator.
    /// </summary>
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<ConditionActivity>("Condition", "Chooses a branch by comparing a result with a value",
        [ActivityDefinitions.In, new(ActivityPortAlignment.Right, PortOutcomes.Undefined), new(ActivityPortAlignment.Left, PortOutcomes.Failure)],
        [new ActivityParameter.ConditionParameter("Condition", true, new ActivityResultParameter { ResultName = string.Empty }, ComparisonOperators.Equal) { DisplayOnBlock = true }],
        composition: PortCompositions.Conditional);

    public Task<PortOutcomes> ExecuteAsync(ActivityContext context)
    {
        // Reads every condition parameter of the block, not only the first, so one block can carry
        // several.
        var conditions = context.Activity.Parameters.OfType<ActivityParameter.ConditionParameter>().ToList();
        if (conditions.Count == 0)
        {
            // With no conditions there is nothing to decide, so the activity throws instead of
            // picking a branch.
            throw new InvalidOperationException("The condition has nothing to compare.");
        }

        // All stops at the first condition that fails, so later conditions are not resolved.
        var holds = conditions.All(c => Holds(context.Run.Result(c.ActivityResult), c.Operator, context.Run.Resolve(c.ComparisonValue)));
        context.Comment = holds ? "The condition holds" : "The condition does not hold";
        return Task.FromResult(holds ? PortOutcomes.Success : PortOutcomes.Failure);
    }

    private static bool Holds(string? value, ComparisonOperators comparison, string? expected)
    {
        // A missing value on either side compares as an empty string.
        value ??= string.Empty;
        expected ??= string.Empty;
        // The single & runs both parses, so left and right are both definitely assigned. Numbers
        // are used only when both sides parse. E.g. "10" against "9" is greater as numbers, though
        // smaller as text. "1,000" equals "1000", because NumberStyles.Number accepts group
        // separators.
        var numbers = decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var left)
                      & decimal.TryParse(expected, NumberStyles.Number, CultureInfo.InvariantCulture, out var right);
        var order = numbers ? left.CompareTo(right) : string.Compare(value, expected, StringComparison.Ordinal);
        // Contains, StartsWith and EndsWith always work on the text, even for numbers, while the
        // ordering operators use order. Each pair of synonyms gives the same answer, and any other
        // operator throws.
        return comparison switch
        {
            ComparisonOperators.Equal or ComparisonOperators.EqualTo => order == 0,
            ComparisonOperators.NotEqual or ComparisonOperators.DoesNotEqual => order != 0,
            ComparisonOperators.Contains => value.Contains(expected, StringComparison.Ordinal),
            ComparisonOperators.NotContain => !value.Contains(expected, StringComparison.Ordinal),
            ComparisonOperators.StartsWith => value.StartsWith(expected, StringComparison.Ordinal),
            ComparisonOperators.EndsWith => value.EndsWith(expected, StringComparison.Ordinal),
            ComparisonOperators.GreaterThan or ComparisonOperators.MoreThan => order > 0,
            ComparisonOperators.LessThan => order < 0,
            _ => throw new InvalidOperationException($"The condition has no comparison ({comparison})."),
        };
    }
}
