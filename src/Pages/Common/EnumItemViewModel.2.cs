/*
 * Pairs an enum value with the text shown for it.
 */
namespace Master.Pages.Common
{
	public class EnumItemViewModel<TEnum> where TEnum : Enum
	{
		public TEnum Value { get; set; } = default!;

		public string DisplayText { get; set; } = null!;

	}
}
