/*
 * Splits the generated API paths between Swagger documents. Documents whose name contains the
 * nuget section name keep only paths under /api/nuget/, and every other document drops those
 * paths; the prefix check ignores case.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Master.Filters
{
    public class NugetApiPathDocumentFilter : IDocumentFilter
    {
        public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
        {
            if (context.DocumentName.Contains(ConfigureSwaggerOptions.NugetSwaggerSectionName))
            {
                ExcludeApiPaths(swaggerDoc, key => !key.StartsWith("/api/nuget/", StringComparison.OrdinalIgnoreCase));
                return;
            }
            ExcludeApiPaths(swaggerDoc, key => key.StartsWith("/api/nuget/", StringComparison.OrdinalIgnoreCase));
            return;
        }

        private static void ExcludeApiPaths(OpenApiDocument swaggerDoc, Func<string, bool> predicate)
        {
            // Keys are copied into a list first, because removing entries while enumerating the
            // dictionary would throw.
            var pathsToRemove = swaggerDoc.Paths.Keys.Where(predicate).ToList();
            foreach (var path in pathsToRemove)
            {
                swaggerDoc.Paths.Remove(path);
            }
        }
    }
}
