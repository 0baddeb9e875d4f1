using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
namespace Master.Filters

{
    /// <summary>
    /// Заменяет в пути {version} на актуальную версию
    /// ДЛя того чтобы версия отображалась корректно, её нужно указать в swaggerDoc.Info.Version
    /// </summary>
    public class ReplaceVersionWithExactValueInPath : IDocumentFilter
    {
        /// <inheritdoc />
        public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
        {
            // Paths are rebuilt into a new collection because dictionary keys cannot be renamed in
            // place.
            var paths = new OpenApiPaths();
            foreach (var path in swaggerDoc.Paths)
            {
                // The "v{version}" replacement runs first so a "v" prefix is not doubled. E.g.
                // with Info.Version "2", api/v{version}/robots becomes api/v2/robots.
                var key = path.Key
                    .Replace("v{version}", "v" + swaggerDoc.Info.Version)
                    .Replace("{version}", swaggerDoc.Info.Version);

                // Add throws if two paths collapse to the same key after the replacement.
                paths.Add(key, path.Value);
            }
            swaggerDoc.Paths = paths;
        }
    }

}
