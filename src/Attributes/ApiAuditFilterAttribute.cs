/*
 * Records an audit entry for each controller action after it has run, when the "AuditAPI" feature
 * flag is on and the merged ApiAudit settings do not disable it. Settings come from the
 * method-level ApiAudit attribute first, then the class-level one, then values derived from the
 * HTTP method and controller name. The filter builds an ApiAuditContext step by step (user, IP,
 * action and section, then controller getters, action arguments and locals, then object id and
 * name) because the comment templates read those values. It then renders a success, cancel or
 * error comment and writes it through IAuditService. When the executed context carries an
 * exception, nothing is written yet: a callback is stored in HttpContext.Items under
 * AuditFinalyzerKey, and the error comment is rendered and written only when other code invokes
 * it.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Models.Enums;
using Master.Api.Controllers;
using Master.Attributes.ApiAudit;
using Master.Attributes.ApiAudit.Proxies;
using Master.Attributes.ApiAudit.Templates;
using Master.Attributes.ExceptionHandlers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Routing.Patterns;
using Microsoft.FeatureManagement;
using Microsoft.Net.Http.Headers;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Master.Attributes;

/// <summary>
/// Фильтр API: аудит действий через IAuditService.
/// Лог содержит пользователя, действие, раздел, объект и комментарий.
/// </summary>
public sealed class ApiAuditFilterAttribute : ActionFilterAttribute
{
    /// <summary>
    /// Both dependencies are required; passing null for either throws ArgumentNullException when
    /// the filter is built, not later during a request.
    /// </summary>
    public ApiAuditFilterAttribute(
        IAuditService auditService,
        IFeatureManager featureManager)
    {
        _auditService = auditService ?? throw new ArgumentNullException(nameof(auditService));
        _featureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));
    }

    /// <summary>
    /// Key under which the deferred audit callback is placed in HttpContext.Items; it is public so
    /// the code that handles exceptions can look the callback up and invoke it.
    /// </summary>
    public const string AuditFinalyzerKey = "__AuditFinalyzer";

    private readonly IAuditService _auditService;
    private readonly IFeatureManager _featureManager;

    #region шаблоны комментариев

    /// <summary>
    /// Default comment templates, filled by indexing a template with the ApiAuditContext; a group
    /// (success, cancelled, error) is picked by outcome and a member by LoggableAction, with the
    /// "any" variant naming the action through ActionDisplay for every action other than Read,
    /// Create, Update and Delete.
    /// </summary>
    private static readonly ApiAuditStringTemplate _readSuccess      = "User {UserDisplay}{IpDisplay} viewed {ObjectDisplayFull}{SectionDisplay}.";
    private static readonly ApiAuditStringTemplate _createSuccess    = "User {UserDisplay}{IpDisplay} created {ObjectDisplayFull}{SectionDisplay}.";
    private static readonly ApiAuditStringTemplate _updateSuccess    = "User {UserDisplay}{IpDisplay} updated {ObjectDisplayFull}{SectionDisplay}.";
    private static readonly ApiAuditStringTemplate _deleteSuccess    = "User {UserDisplay}{IpDisplay} deleted {ObjectDisplayFull}{SectionDisplay}.";
    private static readonly ApiAuditStringTemplate _anySuccess       = "User {UserDisplay}{IpDisplay} performed {ActionDisplay} on {ObjectDisplayFull}{SectionDisplay}.";

    private static readonly ApiAuditStringTemplate _readCanceled     = "Cancelled: viewing {ObjectDisplayFull}{SectionDisplay} by {UserDisplay}{IpDisplay}.";
    private static readonly ApiAuditStringTemplate _createCanceled   = "Cancelled: creation of {ObjectDisplayFull}{SectionDisplay} by {UserDisplay}{IpDisplay}.";
    private static readonly ApiAuditStringTemplate _updateCanceled   = "Cancelled: update of {ObjectDisplayFull}{SectionDisplay} by {UserDisplay}{IpDisplay}.";
    private static readonly ApiAuditStringTemplate _deleteCanceled   = "Cancelled: deletion of {ObjectDisplayFull}{SectionDisplay} by {UserDisplay}{IpDisplay}.";
    private static readonly ApiAuditStringTemplate _anyCanceled      = "Cancelled: {ActionDisplay} for {ObjectDisplayFull}{SectionDisplay} by {UserDisplay}{IpDisplay}.";

    private static readonly ApiAuditStringTemplate _readException    = "Error viewing {ObjectDisplayFull}{SectionDisplay} by {UserDisplay}{IpDisplay}: {ExceptionDisplay}.";
    private static readonly ApiAuditStringTemplate _createException  = "Error creating {ObjectDisplayFull}{SectionDisplay} by {UserDisplay}{IpDisplay}: {ExceptionDisplay}.";
    private static readonly ApiAuditStringTemplate _updateException  = "Error updating {ObjectDisplayFull}{SectionDisplay} by {UserDisplay}{IpDisplay}: {ExceptionDisplay}.";
    private static readonly ApiAuditStringTemplate _deleteException  = "Error deleting {ObjectDisplayFull}{SectionDisplay} by {UserDisplay}{IpDisplay}: {ExceptionDisplay}.";
    private static readonly ApiAuditStringTemplate _anyException     = "Error performing {ActionDisplay} on {ObjectDisplayFull}{SectionDisplay} by {UserDisplay}{IpDisplay}: {ExceptionDisplay}.";

    #endregion

    /// <summary>
    /// The action always runs exactly once through next(), whether or not auditing is on; auditing
    /// only reads the outcome afterwards, so it cannot block or alter the action.
    /// </summary>
    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // если фича отключена — просто выполняем действие без аудита
        if (!(await _featureManager.IsEnabledAsync("AuditAPI")))
        {
            // With the flag off the executed context is discarded and no context is built, so
            // neither the controller-type check nor the audit write happens.
            await next();

            return;
        }

        // Awaiting the action first lets the comment reflect cancellation, the returned status
        // code or an exception.
        ActionExecutedContext? result = await next();

        // Settings are resolved after execution so that values derived from the request can use
        // the executed context.
        ApiAuditAttribute settings = GetSettings(context, result);
        if (settings.Disabled)
        {
            return;
        }

        // The order of the three build steps matters: custom object templates used below are
        // rendered against the context, so Getters, Parameters and Locals must already be set.
        ApiAuditContext templateContext = BuildInitialContext(context, result, settings);

        // Context shortcuts
        await BuildContextShortcutsAsync(context, result, settings, templateContext);

        // Object ID and Object Name
        await BuildObjectIdNameAsync(context, result, settings, templateContext);

        // comment + audit
        if (result is null || result.Exception is not null) // Exception if caught in middleware, else "result" does not contain Exception
        {
            // The record is deferred; if nothing later invokes the stored callback, no audit
            // record is written for this request.
            MakeAuditFinalyzer(context, settings, templateContext);
        }
        else
        {
            // Outcomes without an exception are written immediately, including error status codes
            // returned as results.
            string comment = MakeComment(result, settings, templateContext);
            await WriteAudit(templateContext, comment);
        }
    }

    /// <summary>
    /// Fills the fields that need no controller: user name, IP, and the action and section taken
    /// from the merged settings.
    /// </summary>
    private static ApiAuditContext BuildInitialContext(ActionExecutingContext context, ActionExecutedContext? result, ApiAuditAttribute settings)
    {
        return new ApiAuditContext(context, result)
        {
            UserName = GetUserName(context, result),
            UserIP = GetUserIpAddress(context, result),
            Action = settings.Action,
            Section = settings.Section
        };
    }

    /// <summary>
    /// Exposes three variable sources to the templates: values computed by the controller, the
    /// bound action arguments keyed by parameter name, and a locals proxy over the controller
    /// itself.
    /// </summary>
    private static async Task BuildContextShortcutsAsync(ActionExecutingContext context, ActionExecutedContext? result, ApiAuditAttribute settings, ApiAuditContext templateContext)
    {
        // The executed context's controller is preferred, with the executing context's as the
        // fallback.
        ControllerBase? controllerBase = (ControllerBase)(result!.Controller ?? context.Controller);
        // Any other controller type raises InvalidOperationException here, after the action has
        // already run, so the action's effects remain but the request fails.
        AbstractAuditableApiController? controller = controllerBase as AbstractAuditableApiController;
        // for now we deny unknown controllers and require inheritance from AbstractAuditableApiController
        if (controller == null)
            throw new InvalidOperationException($"Controller {controllerBase?.GetType().FullName} must inherit from {nameof(AbstractAuditableApiController)}.");

        templateContext.Controller = controller;
        templateContext.Getters = new ApiAuditVariablesProxy(await controller.ComputeCustomGettersAsync());
        templateContext.Parameters = new ApiAuditVariablesProxy(context.ActionArguments.ToDictionary());
        templateContext.Locals = new ApiAuditVariablesProxy(new ApiAuditLocalsProxy(controller));
    }

    /// <summary>
    /// Custom templates take precedence; otherwise the id comes from the route and the name from
    /// the controller's lookup. Example: route "orders/{id}" with id "42" and a lookup that returns
    /// blank, with no templates set, ends with ObjectId "" and ObjectName "42".
    /// </summary>
    private static async Task BuildObjectIdNameAsync(ActionExecutingContext context, ActionExecutedContext? result, ApiAuditAttribute settings, ApiAuditContext templateContext)
    {
        string? id = settings.ChangedObjectTemplate?[templateContext] ?? GetObjectId(context, result);
        string? name = settings.ChangedObjectNameTemplate?[templateContext] ?? await GetObjectNameAsync(context, result, id);

        // Moving the id into the name keeps something readable in the name field when the
        // controller cannot resolve one; it is skipped whenever either custom template is set.
        if (string.IsNullOrWhiteSpace(name) && settings.ChangedObjectTemplate == null && settings.ChangedObjectNameTemplate == null)
        {
            name = id;
            id = string.Empty;
        }

        templateContext.ObjectId = id;
        templateContext.ObjectName = name;
    }

    /// <summary>
    /// Decides success versus error by status code, not by exception. Example: a
    /// NotFoundObjectResult holding "missing" yields code 404 and message "missing", so the error
    /// template is used; OkResult yields 200 and the success template.
    /// </summary>
    private static string MakeComment(ActionExecutedContext result, ApiAuditAttribute settings, ApiAuditContext templateContext)
    {
        // Cancellation is checked first, so a cancelled action is never reported as success or
        // error even if a result is present.
        if (result.Canceled)
        {
            string comment = settings.CanceledCommentTemplate?[templateContext] ??
                settings.Action switch
                {
                    LoggableAction.Read => _readCanceled[templateContext],
                    LoggableAction.Update => _updateCanceled[templateContext],
                    LoggableAction.Delete => _deleteCanceled[templateContext],
                    LoggableAction.Create => _createCanceled[templateContext],
                    _ => _anyCanceled[templateContext],
                };
            return comment;
        }
        else
        {
            ApiExceptionHandlerResult? actionResult = MakeExemptionFromResult(result.Result);
            // A null result is also treated as an error, with ExceptionResult left null for the
            // template to render.
            if (actionResult is null || actionResult.StatusCode >= 400)
            {
                templateContext.ExceptionResult = actionResult;
                return MakeExceptionComment(settings, templateContext);
            }
            else
            {
                string comment = settings.SuccessCommentTemplate?[templateContext] ??
                    settings.Action switch
                    {
                        LoggableAction.Read => _readSuccess[templateContext],
                        LoggableAction.Update => _updateSuccess[templateContext],
                        LoggableAction.Delete => _deleteSuccess[templateContext],
                        LoggableAction.Create => _createSuccess[templateContext],
                        _ => _anySuccess[templateContext],
                    };
                return comment;
            }
        }
    }

    /// <summary>
    /// The closure captures settings and the already-built context, so the deferred record carries
    /// the same user, object and section as an immediate one. Assigning through the indexer
    /// replaces any earlier callback stored under the same key in this request.
    /// </summary>
    private void MakeAuditFinalyzer(ActionExecutingContext context, ApiAuditAttribute settings, ApiAuditContext templateContext)
    {
        context.HttpContext.Items[AuditFinalyzerKey] = new Func<ExceptionContext, ApiExceptionHandlerResult, Task>((exContext, actionResult) =>
        {
            return FinalyzeAudit(settings, templateContext, exContext, actionResult);
        });
    }

    /// <summary>
    /// The exception context and handler result are stored before rendering because the error
    /// templates read them through ExceptionDisplay.
    /// </summary>
    private async Task FinalyzeAudit(ApiAuditAttribute settings, ApiAuditContext templateContext, ExceptionContext exContext, ApiExceptionHandlerResult actionResult)
    {
        templateContext.ExceptionContext = exContext;
        templateContext.ExceptionResult = actionResult;
        string comment = MakeExceptionComment(settings, templateContext);
        await WriteAudit(templateContext, comment);
    }
    
    /// <summary>
    /// Shared by the immediate path, for status codes of 400 and above, and the deferred exception
    /// path; a custom error template overrides the per-action defaults.
    /// </summary>
    private static string MakeExceptionComment(ApiAuditAttribute settings, ApiAuditContext templateContext)
    {
        string comment = settings.ErrorCommentTemplate?[templateContext] ??
            settings.Action switch
            {
                LoggableAction.Read => _readException[templateContext],
                LoggableAction.Update => _updateException[templateContext],
                LoggableAction.Delete => _deleteException[templateContext],
                LoggableAction.Create => _createException[templateContext],
                _ => _anyException[templateContext],
            };
        return comment;
    }

    /// <summary>
    /// Fields are cut to fixed maximum lengths before the record is built: section and IP to 100
    /// characters, object id to 36, object name to 2048. Action always has a value here because
    /// GetSettings fills it on every non-disabled path.
    /// </summary>
    private async Task WriteAudit(ApiAuditContext templateContext, string comment)
    {
        await _auditService.AddAuditRecordAnywayAsync(
            new AuditRecord(
                userName: null!,
                action: templateContext.Action!.Value,
                section: CutString(templateContext.Section, 100),
                comment: comment,
                userIP: CutString(templateContext.UserIP, 100),
                objectId: CutString(templateContext.ObjectId, 36),
                objectName: CutString(templateContext.ObjectName, 2048),
                objectShortName: "",
                objectNumber: "",
                fromStatus: "",
                toStatus: "",
                fromStatusId: "",
                toStatusId: ""
            )
        );
    }

    /// <summary>
    /// Each setting is merged on its own: method attribute, then class attribute, then a derived
    /// value. Example: class Section "Orders" with method Action Delete gives Delete in section
    /// "Orders". Action and Section always end with a value; the templates may stay null.
    /// </summary>
    private static ApiAuditAttribute GetSettings(ActionExecutingContext context, ActionExecutedContext? result)
    {
        ApiAuditAttribute? classAttr = GetClassAttribute(context);
        ApiAuditAttribute? methodAttr = GetMethodAttribute(context);

        // Disabled on the method overrides the class, so a method can re-enable auditing that the
        // class turns off, or the reverse.
        bool disabled = methodAttr?.Disabled ?? classAttr?.Disabled ?? false;
        if (disabled)
        {
            // Only Disabled is read from this instance by the caller, which returns immediately.
            return new ApiAuditAttribute(true, LoggableAction.None, null!, null!, null!, null!, null!, null!);
        }
        else
        {
            ApiAuditAttribute instance =
                new()
                {
                    Disabled = false,
                    Action = methodAttr?.Action ?? classAttr?.Action ?? GetLoggableAction(context, result),
                    Section = methodAttr?.Section ?? classAttr?.Section ?? GetActionSection(context, result),
                    ChangedObjectTemplate = methodAttr?.ChangedObjectTemplate ?? classAttr?.ChangedObjectTemplate,
                    ChangedObjectNameTemplate = methodAttr?.ChangedObjectNameTemplate ?? classAttr?.ChangedObjectNameTemplate,
                    CanceledCommentTemplate = methodAttr?.CanceledCommentTemplate ?? classAttr?.CanceledCommentTemplate,
                    SuccessCommentTemplate = methodAttr?.SuccessCommentTemplate ?? classAttr?.SuccessCommentTemplate,
                    ErrorCommentTemplate = methodAttr?.ErrorCommentTemplate ?? classAttr?.ErrorCommentTemplate
                };
            return instance;
        }
    }

    /// <summary>
    /// Inherited attributes count; if several apply, only the first one returned is used.
    /// </summary>
    private static ApiAuditAttribute? GetClassAttribute(ActionExecutingContext context)
    {
        return context.Controller?.GetType().GetCustomAttributes<ApiAuditAttribute>(true).FirstOrDefault();
    }

    /// <summary>
    /// Only controller actions carry a MethodInfo; other descriptors give no method-level settings.
    /// </summary>
    private static ApiAuditAttribute? GetMethodAttribute(ActionExecutingContext context)
    {
        if (context.ActionDescriptor is ControllerActionDescriptor cad)
        {
            return cad.MethodInfo.GetCustomAttributes<ApiAuditAttribute>(true).FirstOrDefault();
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// The executed context is asked first, then the executing one; the result is never null, with
    /// an empty string when no identity name is found.
    /// </summary>
    private static string GetUserName(ActionExecutingContext context, ActionExecutedContext? result)
    {
        string user = PriorityRetriever.TryGetByPriority(
            () => result!.HttpContext?.User?.Identity?.Name!,
            () => context.HttpContext?.User?.Identity?.Name!,
            defaultValue: string.Empty
        )!;
        return user ?? string.Empty;
    }
    
    /// <summary>
    /// None from the mapper is passed as not valid, so an unmapped verb such as OPTIONS is not
    /// recorded as None and ends as the default Other.
    /// </summary>
    private static LoggableAction GetLoggableAction(ActionExecutingContext context, ActionExecutedContext? result)
    {
        return PriorityRetriever.TryGetByPriority(
            () => ActionFromHttpMethod(result!.HttpContext?.Request?.Method),
            () => ActionFromHttpMethod(context.HttpContext?.Request?.Method),
            defaultValue: LoggableAction.Other,
            validator: (action) => action != LoggableAction.None
        );
    }

    /// <summary>
    /// Matching is exact and case-sensitive: "GET" maps to Read, but "get" maps to None.
    /// </summary>
    private static LoggableAction ActionFromHttpMethod(string? method) => method switch
    {
        "GET" or "HEAD" => LoggableAction.Read,
        "PUT" or "PATCH" => LoggableAction.Update,
        "DELETE" => LoggableAction.Delete,
        "POST" => LoggableAction.Create,
        _ => LoggableAction.None
    };
    
    /// <summary>
    /// Uses the controller name as the section, or "Api" when it cannot be obtained.
    /// </summary>
    private static string GetActionSection(ActionExecutingContext context, ActionExecutedContext? result)
    {
        return (PriorityRetriever.TryGetByPriority(
            () => (result.ActionDescriptor as Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor)?.ControllerName,
            () => (context.ActionDescriptor as Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor)?.ControllerName,
            defaultValue: "Api"
        ))!;
    }

    /// <summary>
    /// Gives an empty string rather than null when neither context yields an id.
    /// </summary>
    private static string GetObjectId(ActionExecutingContext context, ActionExecutedContext? result)
    {
        return (PriorityRetriever.TryGetByPriority(
            () => GetObjectIdFromContext(result!),
            () => GetObjectIdFromContext(context),
            defaultValue: ""
        ))!;
    }
    
    /// <summary>
    /// Builds the id from the last segment of the matched route template only, copying literals and
    /// substituting route values. Example: segment "item-{id}" with id "7" gives "item-7"; a last
    /// segment "list" with no parameter gives null.
    /// </summary>
    private static string? GetObjectIdFromContext(FilterContext context)
    {
        var endpoint = context.HttpContext?.GetEndpoint();
        if (endpoint is not RouteEndpoint route)
            return null;

        RoutePatternPathSegment? lastSegment = route.RoutePattern?.PathSegments?.Last();
        if (lastSegment is null)
            return null;

        bool anyId = lastSegment.Parts.Any(part => part.IsParameter);
        if (!anyId)
            return null;

        StringBuilder sb = new();
        foreach (var part in lastSegment.Parts)
        {
            if (part.IsLiteral)
            {
                sb.Append((part as RoutePatternLiteralPart)?.Content);
            }
            else
            {
                string? parameterName = (part as RoutePatternParameterPart)?.Name;
                if (parameterName is not null)
                {
                    // A route value that is not a string appends nothing, so that parameter
                    // contributes an empty piece.
                    string? value = context.RouteData.Values[parameterName] as string;
                    sb.Append(value);
                }
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Asks the auditable controller to resolve a display name for the id; the lookup is called
    /// even when the id is empty, and the fallback is an empty string.
    /// </summary>
    private static async Task<string> GetObjectNameAsync(ActionExecutingContext context, ActionExecutedContext? result, string? id)
    {
        string name = (await PriorityRetriever.TryGetByPriorityAsync(
            () => (result.Controller as Master.Api.Controllers.AbstractAuditableApiController)?.GetObjectNameByIdAsync(id!) ?? Task.FromResult((string?)null),
            () => (context.Controller as Master.Api.Controllers.AbstractAuditableApiController)?.GetObjectNameByIdAsync(id!) ?? Task.FromResult((string?)null),
            defaultValue: ""
        ))!;
        return name;
    }

    /// <summary>
    /// Falls back to the literal "unknown ip" when no address is found.
    /// </summary>
    private static string GetUserIpAddress(ActionExecutingContext context, ActionExecutedContext? result)
    {
        return PriorityRetriever.TryGetByPriority(
            () => IpAddressHelper.Get(result!.HttpContext?.Request),
            () => IpAddressHelper.Get(context.HttpContext?.Request),
            defaultValue: "unknown ip"
        )!;
    }

    /// <summary>
    /// Truncates by character count; null becomes empty. Example: "abcdef" with limit 4 gives
    /// "abcd", while "abc" stays unchanged.
    /// </summary>
    private static string CutString(string? input, int limitter)
    {
        if (input is null)
        {
            return string.Empty;
        }

        int length = Math.Min(limitter, input.Length);
        return (input[..length]);
    }

    /// <summary>
    /// Try to extract exemption data from action result object
    /// </summary>
    /// <param name="result"></param>
    /// <returns>null if not an exemption result</returns>
    private static ApiExceptionHandlerResult? MakeExemptionFromResult(IActionResult? result)
    {
        // Returns null only when the result itself is null; every other result yields an object,
        // with status 200 when no code can be found.
        if (result is null)
            return null;

        // The interface gives a first status code, which the branches below may override with the
        // concrete type's own StatusCode.
        var statusCode = (result as IStatusCodeActionResult)?.StatusCode; // ObjectResult, JsonResult, ContentResult, StatusCodeResult implement it

        object? payload = null;
        if (result is ObjectResult objectResult)
        {
            payload = objectResult.Value;
            statusCode = objectResult.StatusCode ?? statusCode;
        }
        else if (result is JsonResult jsonResult)
        {
            payload = jsonResult.Value;
            statusCode = jsonResult.StatusCode ?? statusCode;
        }
        else if (result is ContentResult contentResult)
        {
            payload = contentResult.Content;
            statusCode = contentResult.StatusCode ?? statusCode;
        }
        else if (result is FileResult)
        {
            // Files carry no textual payload, so a fixed marker is used as the message.
            payload = "<file result>";
            // statusCode остаётся как был (обычно null или 200)
        }
        else if (result is RedirectResult redirectResult)
        {
            payload = redirectResult.Url;
            // An explicit status code wins; otherwise a permanent redirect counts as 301 and any
            // other as 302, both below 400, so redirects are audited as successes.
            statusCode = statusCode ?? (redirectResult.Permanent ? StatusCodes.Status301MovedPermanently : StatusCodes.Status302Found);
        }
        else
        {
            try
            {
                // For unknown result types, public Value and StatusCode properties are read by
                // reflection; a StatusCode that is not an int is ignored.
                Type type = result.GetType();

                var valueProp = type.GetProperty("Value");
                if (valueProp != null)
                {
                    payload = valueProp.GetValue(result);
                }

                if (statusCode is null)
                {
                    var statusProp = type.GetProperty("StatusCode");
                    if (statusProp != null)
                    {
                        var sc = statusProp.GetValue(result);
                        if (sc is int i)
                        {
                            statusCode = i;
                        }
                    }
                }
            }
            catch
            {
                // ignore reflection errors
            }
        }

        // Example: an EmptyResult has no status code and no Value property, so it yields 200 with
        // message "Unknown reason".
        var code = statusCode ?? StatusCodes.Status200OK;
        var message = payload?.ToString() ?? "Unknown reason";

        return new ApiExceptionHandlerResult(code, message, result);
    }
    /// <summary>
    /// Blank text gives an empty template; otherwise every brace is doubled, so "a{b}" becomes
    /// "a{{b}}" before conversion to a template.
    /// </summary>
    private static ApiAuditStringTemplate MakeTemplateFromString(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }
        else
        {
            return text.Replace("{", "{{").Replace("}", "}}");
        }
    }
}
