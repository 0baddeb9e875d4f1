namespace EVVIVIO.Master.BusinessLogic.Extensions;

public static class StringExtensions
{
    private static readonly char[] ValueSeparators = [',', ';'];

    /// <summary>
    /// Splits a list typed by a user ("a, b; c") into its trimmed, non-empty values; empty for
    /// null text.
    /// </summary>
    public static List<string> ParseValuesString(this string? values)
        => string.IsNullOrWhiteSpace(values)
            ? new List<string>()
            : values.Split(ValueSeparators, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList();

    /// <summary>
    /// The values as one text, "a, b, c", that ParseValuesString reads back.
    /// </summary>
    public static string CreateValuesString(this IEnumerable<string>? values)
        => values == null ? string.Empty : string.Join(", ", values);

    /// <summary>
    /// "WorkItems" becomes "workItems": the first letter is lowered.
    /// </summary>
    public static string ToCamelCase(this string value)
        => string.IsNullOrEmpty(value) || char.IsLower(value[0])
            ? value
            : char.ToLowerInvariant(value[0]) + value[1..];

    /// <summary>
    /// A cron as stored, trimmed and with its fields separated by single spaces.
    /// </summary>
    public static string NormalizeCronExpression(this string? cron)
        => string.Join(' ', (cron ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
}
