/*
 * Lets API controllers collect named values for auditing while a request runs. Actions store
 * variables with AuditVar in one dictionary kept in HttpContext.Items, so the variables live only
 * for the current request. Lazy getters registered with AuditGetter are kept in a dictionary on
 * the controller instance. Public methods marked NonAction expose these to outside code without
 * becoming endpoints: GetAuditVar reads a variable, GetCustomGetterNames lists the getters and
 * ComputeCustomGettersAsync runs them. Names default to the caller's argument text, so
 * AuditVar(createdId) stores the value under "createdId".
 */
using System.Runtime.CompilerServices;
using Master.Attributes;
using Microsoft.AspNetCore.Mvc;

namespace Master.Api.Controllers;

[ServiceFilter(typeof(ApiAuditFilterAttribute))]
public abstract class AbstractAuditableApiController : ControllerBase
{
    /// <summary>
    /// Key under which all audit variables of one request share a single dictionary in
    /// HttpContext.Items.
    /// </summary>
    private const string AuditKey = "__AuditVars";
    /// <summary>
    /// Getters belong to the controller instance rather than to HttpContext.Items, and registering
    /// a duplicate name throws.
    /// </summary>
    private readonly Dictionary<string, Func<Task<string>>> _customGetters = new();

    /// <summary>
    /// NonAction keeps this public method from being routed as an endpoint.
    /// </summary>
    [NonAction]
    public abstract Task<string> GetObjectNameByIdAsync(string id);

    /// <summary>
    /// Returns array of all registered custom getter names for current request.
    /// </summary>
    public string[] GetCustomGetterNames => _customGetters.Keys.ToArray();

    /// <summary>
    /// Gets value of registered variable for current request.
    /// </summary>
    /// <param name="name"></param>
    /// <returns>Absent variable returns <c>default</c> value</returns>
    [NonAction]
    public object? GetAuditVar(string name)
    {
        // Returns null when the variable is absent, when it was stored as null, or when the Items
        // entry is not the expected dictionary type.
        if (HttpContext.Items.TryGetValue(AuditKey, out var varsObj) && varsObj is Dictionary<string, object> vars && vars.TryGetValue(name, out var val))
        {
            return val;
        }

        return null;
    }

    /// <summary>
    /// Executes all registered custom getter methods.
    /// </summary>
    /// <returns>Dictionary<string, string> of executed results for each named getter method.</returns>
    [NonAction]
    public async Task<Dictionary<string, string>> ComputeCustomGettersAsync()
    {
        var result = new Dictionary<string, string>();
        // Getters run one at a time in dictionary order, each awaited. An exception from any
        // getter propagates and discards the results gathered so far.
        foreach (var (name, getter) in _customGetters)
        {
            result.Add(name, await getter());
        }

        return result;
    }

    /// <summary>
    /// Adds variable to list of registered variables for audit for current request.
    /// </summary>
    /// <param name="value">Can be anything and will be serialized to JSON</param>
    /// <param name="name">Variable name can be empty if it could be inferred from <see cref="CallerArgumentExpressionAttribute"/></param>
    protected void AuditVar<T>(T value, [CallerArgumentExpression(nameof(value))] string? name = null)
    {
        // Reached only when the caller explicitly passes a null or empty name, because the
        // compiler otherwise fills in the argument's text.
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentException("Variable name could not be resolved", nameof(name));
        }

        // Creates the dictionary on first use and replaces any value of another type already
        // stored under the key.
        if (!HttpContext.Items.TryGetValue(AuditKey, out var varsObj) || varsObj is not Dictionary<string, object>)
        {
            HttpContext.Items[AuditKey] = new Dictionary<string, object>();
        }

        var vars = (Dictionary<string, object>)HttpContext.Items[AuditKey]!;
        // A later call with the same name overwrites the earlier value, and a null value is stored
        // as null.
        vars[name] = value!;
    }

    /// <summary>
    /// Allows to set up custom getter method for evaluating object's properties which will be potentially required for audit.
    /// </summary>
    /// <param name="getterMethod">Methods that returns audit options as string</param>
    protected void AuditGetter(Func<Task<string>> getterMethod, [CallerArgumentExpression(nameof(getterMethod))] string? name = null)
    {
        ArgumentNullException.ThrowIfNull(getterMethod);
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentException("Getter name could not be resolved", nameof(name));
        }
        
        // Unlike AuditVar, registering the same getter name twice is an error rather than an
        // overwrite.
        if (_customGetters.ContainsKey(name))
            throw new ArgumentException("Getter with name '" + name + "' is already registered");
            
        _customGetters[name] = getterMethod;
    }

    /// <summary>
    /// Allows to set up custom getter method for evaluating object's properties which will be potentially required for audit.
    /// </summary>
    /// <param name="getterMethod">Methods that returns audit options as string</param>
    protected void AuditGetter(Func<string> getterMethod, [CallerArgumentExpression(nameof(getterMethod))] string? name = null)
    {
        ArgumentNullException.ThrowIfNull(getterMethod);
        // Wraps the synchronous getter in a completed task. The name is passed on so it keeps the
        // caller's original argument text.
        AuditGetter(() => Task.FromResult(getterMethod()), name);
    }
}
