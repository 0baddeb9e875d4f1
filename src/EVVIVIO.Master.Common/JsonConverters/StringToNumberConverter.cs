/*
 * Lets System.Text.Json read byte, short, int, long, float, double and decimal, nullable or not,
 * from either number tokens or numeric strings. The factory builds one NumberConverter per target
 * type, which parses through decimal and converts to the underlying type.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EVVIVIO.Master.Common.JsonConverters;

/// <summary>
/// Reads numbers that arrive either as JSON numbers or as numeric text ("42"), as page scripts
/// write them into cookies; empty text reads as null (nullable) or zero. Numbers are written as
/// JSON numbers.
/// </summary>
public class StringToNumberConverter : JsonConverterFactory
{
    private static readonly HashSet<Type> NumberTypes =
    [
        typeof(byte), typeof(short), typeof(int), typeof(long),
        typeof(float), typeof(double), typeof(decimal)
    ];

    public override bool CanConvert(Type typeToConvert)
        => NumberTypes.Contains(Nullable.GetUnderlyingType(typeToConvert) ?? typeToConvert);

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        => (JsonConverter)Activator.CreateInstance(typeof(NumberConverter<>).MakeGenericType(typeToConvert))!;

    private sealed class NumberConverter<T> : JsonConverter<T>
    {
        private static readonly Type NumberType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        private static readonly bool IsNullable = Nullable.GetUnderlyingType(typeof(T)) != null;

        /// <summary>
        /// Only nullable targets ask to see JSON null in Read, which returns null for them.
        /// </summary>
        public override bool HandleNull => IsNullable;

        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Null:
                    return default!;
                case JsonTokenType.Number:
                    // Values are converted through decimal. A value outside the target's range
                    // (300 into byte) throws OverflowException, and fractions into whole types
                    // round to even (2.5 into int gives 2).
                    return (T)Convert.ChangeType(reader.GetDecimal(), NumberType, CultureInfo.InvariantCulture);
                case JsonTokenType.String:
                    var text = reader.GetString();
                    // Blank or whitespace text gives the default: null for nullable targets, zero
                    // otherwise.
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return default!;
                    }

                    // NumberStyles.Number with the invariant culture accepts signs, surrounding
                    // spaces and "1,234.5", but no exponent, so "1e3" is rejected.
                    if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var number))
                    {
                        throw new JsonException($"'{text}' is not a number");
                    }

                    return (T)Convert.ChangeType(number, NumberType, CultureInfo.InvariantCulture);
                default:
                    throw new JsonException($"Unexpected {reader.TokenType} where a number was expected");
            }
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // Values are written through decimal, so a float or double outside decimal's range, or
            // NaN, throws OverflowException.
            writer.WriteNumberValue(Convert.ToDecimal(value, CultureInfo.InvariantCulture));
        }
    }
}
