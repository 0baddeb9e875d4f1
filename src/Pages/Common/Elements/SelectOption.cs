/*
 * An immutable option made of a value, display text, and selected and disabled flags.
 */
namespace Master.Pages.Common.Elements;

public record SelectOption(string Value, string Text, bool Selected = false, bool Disabled = false);
