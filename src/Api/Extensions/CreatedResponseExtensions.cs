/*
 * Builds the response body for a create endpoint. It returns the whole object or only the
 * properties the caller names, found by reflection.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;

namespace Master.Api.Extensions;

public static class CreatedResponseExtensions
{
    public static IActionResult CreatedResponse(this object createdObject, string? fields = null)
    {
        // Field names are split on commas, trimmed, stripped of empties and matched
        // case-insensitively. A null or blank fields string returns the whole object.
        var fieldSet = new HashSet<string>(fields?.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>(),StringComparer.OrdinalIgnoreCase);

        if (fieldSet.Count == 0)
            return new OkObjectResult(createdObject);

        var responseObject = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);

        var properties = createdObject.GetType().GetProperties().Where(prop => fieldSet.Contains(prop.Name));
        foreach (var prop in properties)
        {
            responseObject[prop.Name] = prop.GetValue(createdObject);
        }

        // Requested names with no matching public property still appear, mapped to a message. For
        // example, fields "name,foo" gives Name's value and a message for foo.
        var missingFields = fieldSet.Where(prop => !responseObject.ContainsKey(prop));
        foreach (var missingField in missingFields)
        {
            responseObject[missingField] = "This parameter does not exist or is not available.";
        }

        return new OkObjectResult(responseObject);
    }
}
