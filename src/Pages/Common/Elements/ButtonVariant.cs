/*
 * Five button styles, and Primary is value zero, the default.
 */
namespace Master.Pages.Common.Elements;

public enum ButtonVariant
{
    Primary,
    Secondary,
    Ghost,
    Danger,
    Filled
}
