/*
 * Registers the OpenAPI documents and sorts endpoints into them: each version document comes from
 * a description the provider reports, and the predicate below assigns each endpoint by its group
 * name or its path.
 */
using Asp.Versioning.ApiExplorer;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Master.Filters;

/// <summary>
/// One OpenAPI document per API version, plus the NuGet feed's document (NugetApiPathDocumentFilter
/// keeps the /api/nuget/ paths there and drops them from the others).
/// </summary>
public sealed class ConfigureSwaggerOptions(IApiVersionDescriptionProvider provider) : IConfigureOptions<SwaggerGenOptions>
{
    public const string NugetSwaggerSectionName = "nuget";

    public void Configure(SwaggerGenOptions options)
    {
        foreach (var description in provider.ApiVersionDescriptions)
        {
            options.SwaggerDoc(description.GroupName, new OpenApiInfo
            {
                Title = "Master API",
                Version = description.ApiVersion.ToString(),
                Description = description.IsDeprecated ? "This API version is deprecated." : null,
            });
        }
        // The NuGet document's version label is fixed text, not taken from the API version
        // provider.
        options.SwaggerDoc(NugetSwaggerSectionName, new OpenApiInfo { Title = "Master NuGet feed", Version = "v3" });
        // The nuget document takes paths starting with api/nuget/ in any letter case, whatever
        // their group; a null RelativePath is left out. Version documents take an endpoint only
        // when its GroupName equals the document name.
        options.DocInclusionPredicate((documentName, api) =>
            documentName == NugetSwaggerSectionName
                ? api.RelativePath?.StartsWith("api/nuget/", StringComparison.OrdinalIgnoreCase) == true
                : api.GroupName == documentName);
    }
}
