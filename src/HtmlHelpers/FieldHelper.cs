/*
 * Truncates a value's text for display.
 */
namespace Master.HtmlHelpers;

public static class FieldHelper
{
    public static string GetLimitedString<T>(T value, int maxLength = default)
    {
        if (value == null)
        {
            return null;
        }
        var str = value.ToString();
        // A maxLength of 0, the default, means 300: a 400-character string then becomes its first
        // 299 characters plus "...", and a null value stays null.
        if (maxLength == default)
        {
            maxLength = 300;
        }
        if (str.Length > maxLength)
        {
            return str[..(maxLength - 1)] + "...";
        }
        return str;
    }
}
