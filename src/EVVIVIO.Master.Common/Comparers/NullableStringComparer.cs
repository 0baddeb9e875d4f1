namespace EVVIVIO.Master.Common.Comparers;

/// <summary>
/// Compares strings ordinally, taking null and empty as the same value (a form sends "" where the
/// stored record holds null).
/// </summary>
public class NullableStringComparer : IEqualityComparer<string?>
{
    public bool Equals(string? x, string? y)
        => string.IsNullOrEmpty(x) ? string.IsNullOrEmpty(y) : string.Equals(x, y, StringComparison.Ordinal);

    public int GetHashCode(string? obj)
        => string.IsNullOrEmpty(obj) ? 0 : StringComparer.Ordinal.GetHashCode(obj);
}
