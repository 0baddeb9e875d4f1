/*
 * Reads named audit variables from an auditable controller through GetAuditVar. The indexer passes
 * exceptions through, while TryGet turns a throw into false with a null value.
 */
using Master.Api.Controllers;

namespace Master.Attributes.ApiAudit.Proxies;

public sealed class ApiAuditLocalsProxy(AbstractAuditableApiController controller)
{
    private readonly AbstractAuditableApiController _controller = controller;

    public object? this[string name] => _controller?.GetAuditVar(name);

    public bool TryGet(string name, out object? value)
    {
        value = null;

        try
        {
            if (_controller == null) return false;
            value = _controller.GetAuditVar(name);

            return true;

        }
        catch
        {
            value = null;

            return false;
        }
    }
}
