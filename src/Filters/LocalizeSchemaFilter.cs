/*
 * Swagger schema filter that localizes a model schema's description and each property description.
 * It takes inline per-language tagged text first, and otherwise a resource string keyed by the CLR
 * type name.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Master.Filters;

public sealed class LocalizeSchemaFilter : ISchemaFilter
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public LocalizeSchemaFilter(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public void Apply(OpenApiSchema schema, SchemaFilterContext context)
    {
        var language = ApiLocalizer.GetLanguage(_httpContextAccessor.HttpContext);
        var typeName = context.Type.Name;

        schema.Description = LocalizeText(schema.Description, language, typeName);

        foreach (var property in schema.Properties)
        {
            // A property key is the type name plus the pascal-cased JSON name: property userName
            // on type User gives User.UserName.
            var resourceKey = $"{typeName}.{ApiLocalizer.ToPascalCase(property.Key)}";
            property.Value.Description = LocalizeText(property.Value.Description, language, resourceKey);
        }
    }

    /// <summary>
    /// Unlike the operation filter, a missing resource leaves null here, so the description is
    /// dropped rather than set to empty.
    /// </summary>
    private static string? LocalizeText(string? content, string language, string resourceKey)
    {
        if (!string.IsNullOrWhiteSpace(content))
            return ApiLocalizer.ExtractLocalizedText(content, language);

        return ApiLocalizer.GetFromResources(resourceKey, language);
    }
}
