/*
 * Gives the same by-name lookup over whatever source object it wraps: a locals proxy, a
 * string-keyed dictionary of objects or of strings, or a non-generic IDictionary. Lookups never
 * throw. A null name, a missing name, an unsupported source or an exception from the source all
 * yield false with a null value.
 */
using System.Collections;

namespace Master.Attributes.ApiAudit.Proxies;

public sealed class ApiAuditVariablesProxy(object indexator)
{

    public object? this[string name] => name is not null && TryGet(name, out object? value) ? value : null;

    public bool TryGet(string name, out object? value)
    {
        value = null;

        if (name is null)
        {
            return false;
        }

        (bool success, object? result) = indexator switch
        {
            ApiAuditLocalsProxy sp                       => GetTuple(() => sp.TryGet(name, out object? v) ? (true, v) : (false, null)),
            IDictionary<string, object?> dictObj         => GetTuple(() => dictObj.TryGetValue(name, out object? v) ? (true, v) : (false, null)),
            IDictionary<string, string?> dictStr         => GetTuple(() => dictStr.TryGetValue(name, out string? v) ? (true, v) : (false, null)),
            IDictionary dictObj2                         => GetTuple(() => dictObj2.Contains(name) ? (true, dictObj2[name]) : (false, null)),
            _ => (false, null)
        };

        value = result;

        return success;
    }

    private static (bool, object?) GetTuple(Func<(bool, object?)> getter)
    {
        try
        {
            return getter();
        }
        catch
        {
            // default here is (false, null), so a getter that throws reads as a miss.
            return default;
        }
    }
}
