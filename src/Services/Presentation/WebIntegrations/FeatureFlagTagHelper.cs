/*
 * Renders a <featureFlags> element as a script block that declares featureFlagList, a JSON array
 * of the strings MasterFeatureManager reports as enabled. The element's child content follows the
 * declaration, so that content can read the list.
 */
using System.Text;

using Microsoft.AspNetCore.Razor.TagHelpers;
using EVVIVIO.Master.Infrastructure;

namespace Master.Services.Presentation.WebIntegrations;

[HtmlTargetElement("featureFlags")]
public sealed class FeatureFlagTagHelper : TagHelper
{
    public bool OnContentLoaded { get; set; } = false;

    public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
    {
        // With OnContentLoaded set, the base implementation runs and no script is produced.
        if (OnContentLoaded)
        {
            await base.ProcessAsync(context, output);
            return;
        }

        var enabledFeatures = MasterFeatureManager.ListEnabledFeatures();

        var sb = new StringBuilder();

        sb.Append(enabledFeatures.ToJavascript());

        var content = await output.GetChildContentAsync();

        sb.Append(content.GetContent());

        output.TagName = "script";
        output.Content.AppendHtml(sb.ToString());
    }
}

internal static class JsListExtensions
{
    private const string CLIENT_VAR_NAME = $"featureFlagList";

    /// <summary>
    /// Serializes the strings as a JSON array, so an empty list yields var featureFlagList = [];.
    /// The naming and null options have no effect on plain strings.
    /// </summary>
    internal static string ToJavascript(this List<string> list)
    {
        var sb = new StringBuilder();

        sb.Append($"var {CLIENT_VAR_NAME} = ");

        var serializationOptions = new System.Text.Json.JsonSerializerOptions
        {
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
        };

        var str = System.Text.Json.JsonSerializer.Serialize(list, serializationOptions);

        sb.Append(str);
        sb.Append(';');

        return sb.ToString();
    }

}
