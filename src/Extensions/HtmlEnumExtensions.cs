/*
 * Serializes an enum's member names and integer values into a JSON object that a Razor view can
 * embed, leaving out the value -1 and the member named Undefined.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Text.Json;

namespace Master.Extensions;

public static class HtmlEnumExtensions
{
    public static HtmlString EnumToString<T>(this IHtmlHelper helper)
    {
        // Unboxing to int works only for enums whose underlying type is int; for other types,
        // enumeration throws InvalidCastException.
        IEnumerable<int> list = Enum.GetValues(typeof(T)).Cast<int>();

        // Two members sharing a value, such as A = 1 and B = 1, produce the same name from
        // GetName, and ToDictionary then throws ArgumentException.
        IDictionary<string, int> value = list
            .Except(new[] { -1 })
            .ToDictionary(value => Enum.GetName(typeof(T), value));
        // Removing by name also drops Undefined when its value is not -1. Remove simply returns
        // false if no such member exists.
        value.Remove("Undefined");

        return new HtmlString(JsonSerializer.Serialize(value));
    }
}
