namespace EVVIVIO.Master.Common.Extensions;

public static class EnumerableExtensions
{
    /// <summary>
    /// The values joined by the separator; empty text for none.
    /// </summary>
    public static string ToGroupString(this IEnumerable<string>? values, string separator)
        => values == null ? string.Empty : string.Join(separator, values);
}
