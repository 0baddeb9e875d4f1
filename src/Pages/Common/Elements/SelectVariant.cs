/*
 * Two select styles, and Default is zero, so an unset field means Default.
 */
namespace Master.Pages.Common.Elements;

public enum SelectVariant
{
    Default,
    Table
}
