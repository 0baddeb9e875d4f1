using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Master.Filters;

/// <summary>
/// Заменяет OpenAPI-схему NuGetVersion на string,
/// чтобы автогенерированные клиенты десериализовали его как строку, а не объект.
/// </summary>
public class NuGetVersionSchemaFilter : ISchemaFilter
{
    /// <inheritdoc />
    public void Apply(OpenApiSchema schema, SchemaFilterContext context)
    {
        // Only the exact type matches. Clearing Properties and Reference keeps the schema from
        // still pointing at an object definition.
        if (context.Type == typeof(NuGet.Versioning.NuGetVersion))
        {
            schema.Type = "string";
            schema.Format = "nuget-version";
            schema.Properties = null!;
            schema.Reference = null!;
        }
    }
}
