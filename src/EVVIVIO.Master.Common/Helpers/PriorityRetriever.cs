namespace EVVIVIO.Master.Common.Helpers;

/// <summary>
/// Reads a value from the first source that yields one: a source that throws, returns null or
/// fails the validator passes the turn to the next; when none yields, the default is returned.
/// </summary>
public static class PriorityRetriever
{
    public static T TryGetByPriority<T>(Func<T> primary, Func<T> fallback, T defaultValue, Func<T, bool>? validator = null)
    {
        foreach (var source in new[] { primary, fallback })
        {
            try
            {
                var value = source();
                if (value is not null && (validator is null || validator(value)))
                    return value;
            }
            catch (Exception)
            {
                // The source could not answer; the next one is asked.
            }
        }

        return defaultValue;
    }

    public static async Task<T> TryGetByPriorityAsync<T>(Func<Task<T>> primary, Func<Task<T>> fallback, T defaultValue, Func<T, bool>? validator = null)
    {
        foreach (var source in new[] { primary, fallback })
        {
            try
            {
                var value = await source();
                if (value is not null && (validator is null || validator(value)))
                    return value;
            }
            catch (Exception)
            {
                // The source could not answer; the next one is asked.
            }
        }

        return defaultValue;
    }
}
