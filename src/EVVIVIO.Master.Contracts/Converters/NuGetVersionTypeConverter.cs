/*
 * Lets TypeDescriptor-based callers turn text into a NuGetVersion and back. Both Can methods
 * accept string and defer any other type to TypeConverter. ConvertFrom trims the text and parses
 * it, and ConvertTo writes the normalized form.
 */
using System.ComponentModel;
using System.Globalization;
using NuGet.Versioning;

namespace EVVIVIO.Master.Contracts.Converters;

/// <summary>
/// Converts NuGetVersion from and to its string form ("1.2.3-beta") for TypeDescriptor users such as
/// model binding.
/// </summary>
public sealed class NuGetVersionTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
        => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
        => destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
    {
        if (value is string text)
        {
            // Blank or whitespace text yields null instead of an error. Other text is trimmed
            // first, so " 1.2.3 " parses as 1.2.3, while text that is not a version makes Parse
            // throw.
            return string.IsNullOrWhiteSpace(text) ? null : NuGetVersion.Parse(text.Trim());
        }
        return base.ConvertFrom(context, culture, value);
    }

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
    {
        if (destinationType == typeof(string) && value is NuGetVersion version)
        {
            // This is the normalized form, so a version parsed from "1.0" comes back as "1.0.0".
            return version.ToNormalizedString();
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }
}
