using System.Text.Json;
using Quartz;

namespace EVVIVIO.Master.BusinessLogic.Services.QuartzJobs;

public static class JobExecutionContextExtensions
{
    private const string ModelKey = "model";

    /// <summary>
    /// The model that was scheduled with the job (under the "model" key of the trigger or job data);
    /// a model stored as JSON text is deserialized. Default when none was given.
    /// </summary>
    public static T? GetModel<T>(this IJobExecutionContext context)
    {
        if (!context.MergedJobDataMap.TryGetValue(ModelKey, out var value) || value == null)
        {
            return default;
        }

        return value switch
        {
            T model => model,
            string json => JsonSerializer.Deserialize<T>(json),
            _ => throw new InvalidCastException(
                $"Job data '{ModelKey}' of job {context.JobDetail.Key} is {value.GetType().Name}, not {typeof(T).Name}")
        };
    }
}
