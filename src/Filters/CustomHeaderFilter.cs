/*
 * A Swagger operation filter that marks an operation deprecated in the OpenAPI document when the
 * API explorer reports its action as deprecated, and otherwise leaves the flag untouched.
 */
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Master.Filters;

public class CustomHeaderFilter : IOperationFilter
{
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        var apiDescription = context.ApiDescription;

        if (apiDescription.IsDeprecated)
        {
            operation.Deprecated = true;
        }
    }
}
