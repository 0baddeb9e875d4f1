/*
 * Tag helper that turns a <masterEnums> element into a script block defining a JavaScript constant
 * named common2. The constant maps each public top-level enum from the assembly that holds
 * WorkStatus to its member values and localized display names. The element's child content is
 * appended after the constant in the same script. Setting OnContentLoaded skips this generation.
 */
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Master.Services.Presentation;
using Master.Shared;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.HtmlHelpers;

[HtmlTargetElement("masterEnums")]
public sealed class EnumTagHelper : TagHelper
{
    private readonly IStringLocalizer<SharedResource> _localizer;

    public EnumTagHelper(IStringLocalizer<SharedResource> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// When true, processing is left to the base TagHelper, which changes nothing, so the element
    /// is output as written.
    /// </summary>
    public bool OnContentLoaded { get; set; }

    public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
    {
        if (OnContentLoaded)
        {
            await base.ProcessAsync(context, output);
            return;
        }

        // IsPublic is false for nested types, so only top-level public enums are included; values
        // are read as int, and each display name comes from the shared localizer keyed by the
        // member name.
        var descriptions = typeof(WorkStatus).Assembly.DefinedTypes.Where(x => x.IsEnum && x.IsPublic).ToList()
            .Select(
                publicEnum => new EnumPresentationModel
                {
                    Name = publicEnum.Name,
                    Values = publicEnum.GetEnumValues().Cast<int>().Select(
                            x => new EnumPresentationValueModel
                            {
                                Value = x,
                                Name = publicEnum.GetEnumName(x),
                                Locale = _localizer[publicEnum.GetEnumName(x)]
                            })
                        .ToArray()
                })
            .ToList();

        var sb = new StringBuilder();
        sb.Append(ToJavascript(descriptions));
        // Child content follows the generated constant, so page script inside the element can use
        // common2.
        sb.Append((await output.GetChildContentAsync()).GetContent());
        output.TagName = "script";
        output.Content.AppendHtml(sb.ToString());
    }

    /// <summary>
    /// Builds one object literal: Color { Red = 1 } becomes Color: {values: {"Red": 1, }, locales:
    /// {"Red": "&lt;localized Red&gt;", }}, with trailing commas, which JavaScript accepts.
    /// </summary>
    private static string ToJavascript(IEnumerable<EnumPresentationModel> enumDescriptions)
    {
        var builder = new StringBuilder();
        builder.Append("const common2 = { ");
        foreach (var x in enumDescriptions)
        {
            builder.Append($" {x.Name}: "); // enum name
            builder.Append(" {");
            var valuesBuilder = new StringBuilder();
            var localesBuilder = new StringBuilder();
            valuesBuilder.Append("values: {");
            localesBuilder.Append("locales: {");
            foreach (var y in x.Values)
            {
                valuesBuilder.Append($"\"{y.Name}\": {y.Value}, ");
                localesBuilder.Append($"\"{y.Name}\": \"{y.Locale}\", ");
            }

            valuesBuilder.Append(" }, ");
            localesBuilder.Append(" }");
            builder.Append(valuesBuilder);
            builder.Append(localesBuilder);
            builder.Append("}, ");
        }

        builder.Append(" };");
        return builder.ToString();
    }
}
