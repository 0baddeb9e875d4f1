/*
 * Provides a digits-only check and a helper that turns line breaks into spaces.
 */
namespace Master.Services.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNumeric(this string value)
        {
            value = value?.Trim();

            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // After trimming, every character must pass char.IsNumber, so a sign or a decimal
            // point fails: " 42 " passes, while "-5" and "1.5" do not.
            return value.Length > 0 && System.Linq.Enumerable.All(value, char.IsNumber);
        }

        public static string ReplaceLineBreakWithSpace(this string value)
        {
            // The \r\n pair is replaced first so that it becomes one space: "a\r\nb" gives "a b",
            // not "a  b".
            return value.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
        }
    }
}
