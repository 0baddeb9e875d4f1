/*
 * Joins title parts with dots: Title("Users", "Edit") gives Users.Edit.
 */
namespace Master.HtmlHelpers
{
    public static class TitleHelper
    {
        public static string Title(params string[] parts) => string.Join(".", parts);
    }

}
