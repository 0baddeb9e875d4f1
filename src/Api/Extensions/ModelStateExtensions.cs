/*
 * Collects every model-state error message across all keys into one flat list.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Master.Api.Extensions;

public static class ModelStateExtensions
{
    public static List<string> GetErrorMessages(this ModelStateDictionary dictionary)
    {
        return dictionary.SelectMany(m => m.Value.Errors)
            .Select(m => m.ErrorMessage)
            .ToList();
    }
}
