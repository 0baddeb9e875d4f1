/*
 * Holds the state of one audited API action for audit message templates: the MVC executing context
 * and an optional executed context, exception details, the controller, variable proxies and the
 * audit fields. The display properties turn nullable fields into ready-to-print fragments with
 * fallbacks, so a template can join UserDisplay + IpDisplay + SectionDisplay without null checks.
 * ApiAuditStringTemplate exposes each public property as a template variable of the same name.
 */
using Master.Api.Controllers;
using Master.Attributes.ApiAudit.Proxies;
using Master.Attributes.ExceptionHandlers;
using Microsoft.AspNetCore.Mvc.Filters;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Attributes.ApiAudit;

public sealed class ApiAuditContext
{
    public ApiAuditContext(ActionExecutingContext context, ActionExecutedContext? result)
    {
        // The executing context is required and a null one throws at once; a null executed context
        // is accepted and stored as is.
        ExecutingContext = context ?? throw new ArgumentNullException(nameof(context));
        ExecutedContext  = result;
    }

    public ActionExecutingContext ExecutingContext { get; private set; }

    public ActionExecutedContext? ExecutedContext { get; private set; }

    public ExceptionContext? ExceptionContext { get; set; }
    public ApiExceptionHandlerResult? ExceptionResult { get; set; }

    public AbstractAuditableApiController? Controller { get; set; }

    public ApiAuditVariablesProxy? Getters    { get; set; }
    public ApiAuditVariablesProxy? Parameters { get; set; }
    public ApiAuditVariablesProxy? Locals     { get; set; }

    public string? UserName { get; set; }

    public LoggableAction? Action { get; set; }

    public string? Section { get; set; }
    
    public string? ObjectId { get; set; }
    
    public string? ObjectName { get; set; }
    
    public string? UserIP { get; set; }

    public string UserDisplay => !string.IsNullOrWhiteSpace(UserName) ? UserName : "(unknown user)";

    public string IpDisplay => !string.IsNullOrWhiteSpace(UserIP) ? $" (IP {UserIP})" : string.Empty;

    public string ObjectDisplay => !string.IsNullOrWhiteSpace(ObjectName) ? ObjectName : "object";

    /// <summary>
    /// Works like IpDisplay, so ObjectDisplayFull reads "object (id=42)" when only the id is set.
    /// </summary>
    public string IdDisplay => !string.IsNullOrWhiteSpace(ObjectId) ? $" (id={ObjectId})" : string.Empty;

    public string ObjectDisplayFull => ObjectDisplay + IdDisplay;

    public string SectionDisplay => !string.IsNullOrWhiteSpace(Section) ? $" in section {Section}" : string.Empty;

    public string ActionDisplay => Action is null ? "action" : Action.Value.ToString();

    public string ExceptionDisplay
    {
        get
        {
            // The type name comes from the thrown exception first, then from the handler result's
            // IActionResult type. The message comes from the handler result first, then from the
            // raw exception.
            string? type    = ExceptionContext?.Exception?.GetType().Name ?? ExceptionResult?.Result?.GetType().Name;
            string? message = ExceptionResult?.Message ?? ExceptionContext?.Exception?.Message;

            // When both are blank the text is "Unknown error". When only one is blank, a
            // placeholder fills that side, so a type with no message gives "TypeName: Unknown
            // reason".
            return string.IsNullOrWhiteSpace(type) && string.IsNullOrWhiteSpace(message) ?
                "Unknown error" :
                $"{(string.IsNullOrWhiteSpace(type) ? "Exemption" : type)}: {(string.IsNullOrWhiteSpace(message) ? "Unknown reason" : message)}"
                ;
        }
    }
}
