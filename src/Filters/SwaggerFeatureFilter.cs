/*
 * Removes from the generated OpenAPI document each controller operation whose FeatureGate
 * attributes, on its controller type or on its action method, are not satisfied by the current
 * feature flags. It then drops paths left with no operations. Both levels must pass for an
 * operation to stay, and actions with no gate attributes are left alone.
 */
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Master.Filters;

public class SwaggerFeatureFilter : IDocumentFilter
{
    private readonly IFeatureManager _featureManager;

    public SwaggerFeatureFilter(IFeatureManager featureManager)
    {
        _featureManager = featureManager;
    }

    public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
    {
        foreach (var apiDesc in context.ApiDescriptions)
        {
            // The FeatureGate attributes are read from the controller type and from the action
            // method that this descriptor exposes.
            var actionDescriptor = (ControllerActionDescriptor)apiDesc.ActionDescriptor;

            var controllerFeatures = actionDescriptor.ControllerTypeInfo
                .GetCustomAttributes(typeof(FeatureGateAttribute), true)
                .Select(a => (FeatureGateAttribute)a)
                .ToList();

            var actionFeatures = actionDescriptor.MethodInfo
                .GetCustomAttributes(typeof(FeatureGateAttribute), true)
                .Select(a => (FeatureGateAttribute)a)
                .ToList();

            if (controllerFeatures.Any() || actionFeatures.Any())
            {
                // An attribute passes when all of its features are on (RequirementType.All) or
                // when any is on otherwise, and every attribute must pass. An empty list yields
                // true, so a gate on only one level is decided by that level alone. Example: with
                // RequirementType.Any over "A" and "B" and only B on, the attribute passes. Result
                // blocks synchronously because Apply is not async.
                var controllerEnabled = controllerFeatures.Select(attr =>
                        attr.RequirementType == RequirementType.All
                            ? attr.Features.All(feature => _featureManager.IsEnabledAsync(feature).Result)
                            : attr.Features.Any(feature => _featureManager.IsEnabledAsync(feature).Result))
                    .All(flag => flag);

                var actionEnabled = actionFeatures.Select(attr =>
                        attr.RequirementType == RequirementType.All
                            ? attr.Features.All(feature => _featureManager.IsEnabledAsync(feature).Result)
                            : attr.Features.Any(feature => _featureManager.IsEnabledAsync(feature).Result))
                    .All(flag => flag);

                if (!(controllerEnabled && actionEnabled))
                {
                    // Rebuilds the document key from the relative path, so "api/hosts/{id}"
                    // becomes "/api/hosts/{id}". The path indexer throws KeyNotFoundException when
                    // no entry has this exact key.
                    var path = "/" + apiDesc.RelativePath.TrimEnd('/');
                    // Case-insensitive parsing maps an HTTP method such as "GET" to
                    // OperationType.Get.
                    var operationType =
                        (OperationType)Enum.Parse(typeof(OperationType), apiDesc.HttpMethod, ignoreCase: true);

                    swaggerDoc.Paths[path].Operations.Remove(operationType);

                    // Remove the path if there are no operations left
                    if (!swaggerDoc.Paths[path].Operations.Any())
                    {
                        // Dropping the emptied path keeps the document from listing an endpoint
                        // with no operations.
                        swaggerDoc.Paths.Remove(path);
                    }
                }
            }
        }
    }
}
