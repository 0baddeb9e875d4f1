/*
 * Pairs an enum value with the text shown for it in a list.
 */
namespace Master.Pages.Common;

public class EnumItemViewModel<TEnum> where TEnum : Enum
{
    public TEnum Value { get; set; }
    public string DisplayText { get; set; }
}
