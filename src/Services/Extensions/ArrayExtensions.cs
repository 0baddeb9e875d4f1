/*
 * Joins array elements into one string, semicolon-separated by default.
 */
namespace Master.Services.Extensions;

public static class ArrayExtensions
{
    public static string Join(this string[] value, string separator = ";")
    {
        return string.Join(separator, value);
    }
}
