/*
 * Extension that asks the file version provider to version a static file path, treating the path
 * as relative to an empty base path.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.HtmlHelpers
{
    public static class FileVersionProviderExtensions
    {
        public static string AddAutoVersion(this IFileVersionProvider fileVersionProvider, string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                return fileVersionProvider.AddFileVersionToPath(PathString.Empty, path);
            }

            // Null and empty paths skip the provider and come back as an empty string.
            return path ?? string.Empty;
        }
    }
}
