using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Text.RegularExpressions;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace EVVIVIO.Master.Workflows.Core.Data.Serializers;

/// <summary>
/// Writes and reads the activity sequence of a workflow schema as JSON. Parameters and selector
/// values keep their kind in a "$type" member (the record's name, "SelectorParameter&lt;LongData&gt;"
/// for a selector); enums are written by name.
/// </summary>
public static class ActivitySequenceSerializer
{
    private static readonly Type[] SelectorTypes = typeof(SelectorData).GetNestedTypes()
        .Where(t => t.IsSubclassOf(typeof(SelectorData))).ToArray();

    private static readonly Type[] ParameterTypes = typeof(ActivityParameter).GetNestedTypes()
        .Where(t => !t.IsGenericTypeDefinition && t.IsSubclassOf(typeof(ActivityParameter)))
        .Concat(SelectorTypes.Select(t => typeof(ActivityParameter.SelectorParameter<>).MakeGenericType(t)))
        .ToArray();

    public static readonly JsonSerializerOptions Options = CreateOptions();

    public static string Serialize(ActivitySequenceModel sequence) => JsonSerializer.Serialize(sequence ?? new ActivitySequenceModel(), Options);

    public static ActivitySequenceModel Deserialize(string? json) =>
        string.IsNullOrWhiteSpace(json) ? new ActivitySequenceModel() : JsonSerializer.Deserialize<ActivitySequenceModel>(json, Options) ?? new ActivitySequenceModel();

    private static JsonSerializerOptions CreateOptions()
    {
        var resolver = new DefaultJsonTypeInfoResolver();
        resolver.Modifiers.Add(AddDerivedTypes);
        var options = new JsonSerializerOptions { TypeInfoResolver = resolver, AllowOutOfOrderMetadataProperties = true };
        options.Converters.Add(new JsonStringEnumConverter());
        options.Converters.Add(new RegexConverter());
        return options;
    }

    private static void AddDerivedTypes(JsonTypeInfo info)
    {
        var derived = info.Type == typeof(ActivityParameter) ? ParameterTypes : info.Type == typeof(SelectorData) ? SelectorTypes : null;
        if (derived == null)
        {
            return;
        }

        info.PolymorphismOptions = new JsonPolymorphismOptions();
        foreach (var type in derived)
        {
            var name = type.IsGenericType ? $"SelectorParameter<{type.GetGenericArguments()[0].Name}>" : type.Name;
            info.PolymorphismOptions.DerivedTypes.Add(new JsonDerivedType(type, name));
        }
    }

    private sealed class RegexConverter : JsonConverter<Regex>
    {
        public override Regex? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            reader.GetString() is { } pattern ? new Regex(pattern) : null;

        public override void Write(Utf8JsonWriter writer, Regex value, JsonSerializerOptions options) => writer.WriteStringValue(value.ToString());
    }
}
