/*
 * Two text input styles, and Default is zero, the unset value.
 */
namespace Master.Pages.Common.Elements;

public enum TextInputVariant
{
    Default,
    Table
}
