/*
 * Swagger operation filter that localizes an operation's summary, description, parameter texts,
 * request body and response texts, and the descriptions of the schemas attached to them. The
 * language comes from the lang query value of the request that generates the document. Inline
 * per-language tagged text wins. When the summary, description or a parameter description is
 * blank, a resource string is looked up by a key built from the controller short name and the
 * method name.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Master.Filters;

public sealed class LocalizeDescriptionsFilter : IOperationFilter
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    public LocalizeDescriptionsFilter(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        var language = ApiLocalizer.GetLanguage(_httpContextAccessor.HttpContext);
        // Without a declaring type no resource keys are built, so blank texts simply become empty
        // strings.
        var controllerName = context.MethodInfo.DeclaringType != null
            ? ApiLocalizer.GetControllerShortName(context.MethodInfo.DeclaringType)
            : null;
        var actionName = context.MethodInfo.Name;

        // For UsersController.Get the keys are Users.Get.Summary and Users.Get.Description, and
        // for a parameter id, Users.Get.Param.id.
        operation.Summary = LocalizeText(operation.Summary, language,
            controllerName != null ? $"{controllerName}.{actionName}.Summary" : null);

        operation.Description = LocalizeText(operation.Description, language,
            controllerName != null ? $"{controllerName}.{actionName}.Description" : null);

        if (operation.Parameters != null)
        {
            foreach (var parameter in operation.Parameters)
            {
                parameter.Description = LocalizeText(parameter.Description, language,
                    controllerName != null ? $"{controllerName}.{actionName}.Param.{parameter.Name}" : null);

                ApiLocalizer.SetSchemaDescription(parameter.Schema, language);
            }
        }

        SetLocalizedRequestBody(operation.RequestBody, language);
        SetLocalizedResponses(operation.Responses, language);
    }

    /// <summary>
    /// Blank or null inline text falls back to the resource key; a missing key or resource yields
    /// an empty string rather than null.
    /// </summary>
    private static string LocalizeText(string? content, string language, string? resourceKey)
    {
        if (!string.IsNullOrWhiteSpace(content))
            return ApiLocalizer.ExtractLocalizedText(content, language);

        if (resourceKey != null)
            return ApiLocalizer.GetFromResources(resourceKey, language) ?? string.Empty;

        return string.Empty;
    }

    /// <summary>
    /// Request body and response texts get inline extraction only, with no resource fallback.
    /// </summary>
    private static void SetLocalizedRequestBody(OpenApiRequestBody? requestBody, string language)
    {
        if (requestBody?.Description != null)
            requestBody.Description = ApiLocalizer.ExtractLocalizedText(requestBody.Description, language);

        if (requestBody?.Content == null)
            return;

        foreach (var mediaType in requestBody.Content.Values)
            ApiLocalizer.SetSchemaDescription(mediaType.Schema, language);
    }

    private static void SetLocalizedResponses(OpenApiResponses? responses, string language)
    {
        if (responses == null)
            return;

        foreach (var response in responses.Values)
        {
            // A null response description becomes an empty string, because ExtractLocalizedText
            // returns empty for blank input.
            response.Description = ApiLocalizer.ExtractLocalizedText(response.Description, language);

            if (response.Content == null)
                continue;

            foreach (var mediaType in response.Content.Values)
                ApiLocalizer.SetSchemaDescription(mediaType.Schema, language);
        }
    }
}
