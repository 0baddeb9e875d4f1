/*
 * Class-level attribute that reserializes successful object results so that properties holding
 * null are left out of the JSON response.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Master.Filters
{
    [AttributeUsage(AttributeTargets.Class)]
    public class JsonNullIgnoreResultFilter : Attribute, IResultFilter
    {
        public void OnResultExecuting(ResultExecutingContext context)
        {
            // Only ObjectResults with no status or status 200 are rewritten; results with other
            // statuses keep the normal formatter path.
            if (context.Result is not ObjectResult ObjectResult || ObjectResult is not { StatusCode: null or 200 })
                return;

            // For the rewritten response, these options apply instead of the application's
            // configured JSON options.
            var serializerSettings = new JsonSerializerOptions
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };

            context.Result = new JsonResult(ObjectResult.Value, serializerSettings);
        }

        public void OnResultExecuted(ResultExecutedContext context) { }
    }
}
