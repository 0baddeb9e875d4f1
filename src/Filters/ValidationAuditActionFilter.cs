/*
 * Wraps API controller actions with auditing. Invalid model state is recorded as a validation
 * error and answered with a 400 problem response without running the action. Otherwise the action
 * runs and is recorded as a Swagger call, unless the filter sees a 400 status together with a
 * BadRequestObjectResult. Controllers without ApiController pass straight through unaudited.
 * Records carry the user's login, the controller's audit display name, the action and the client
 * IP.
 */
using Master.Attributes;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Filters;

public class ValidationAuditActionFilter : IAsyncActionFilter
{
    private readonly IAuditService _auditService;
    private readonly IMasterUser _user;

    public ValidationAuditActionFilter(
        IAuditService auditService,
        IMasterUser user,
        IFeatureManager featureManager)
    {
        _auditService = auditService;
        _user = user;
    }

    public async Task OnActionExecutionAsync(
        ActionExecutingContext context,
        ActionExecutionDelegate next)
    {
        var hasApiController = context.Controller
            .GetType()
            .GetCustomAttributes(typeof(ApiControllerAttribute), true)
            .Any();

        // Controllers without ApiControllerAttribute, such as MVC view controllers, skip both
        // validation auditing and call auditing.
        if (!hasApiController)
        {
            await next();
            return;
        }

        if (context.ModelState.IsValid == false)
        {
            // Only fields with errors are kept. {"Name": ["Required"], "Port": ["Out of range",
            // "Bad"]} is later joined as "Name: Required; Port: Out of range, Bad".
            var errors = context.ModelState
                .Where(e => e.Value.Errors.Count > 0)
                .ToDictionary(
                    kvp => kvp.Key,
                    kvp => kvp.Value.Errors.Select(e => e.ErrorMessage).ToArray()
                );

            var errorMessages = string.Join("; ", errors.Select(e => $"{e.Key}: {string.Join(", ", e.Value)}"));
            var controllerName = context.Controller.GetType().GetCustomAttributes(typeof(AuditDisplayNameAttribute), true).FirstOrDefault() as AuditDisplayNameAttribute;
            var actionName = context.ActionDescriptor.RouteValues["action"];
            // A non-null bound argument named "id" becomes the record's object id; otherwise the
            // id is an empty string.
            var id = context.ActionArguments
                .Where(x => x.Key == "id" && x.Value != null)
                .Select(x => x.Value?.ToString())
                .FirstOrDefault() ?? string.Empty;
            // Without an AuditDisplayName attribute, the section is null and the composed name is
            // just "." followed by the action, as in ".Create".
            await _auditService.AddAuditRecord(_user.Login,
                LoggableAction.ValidationError,
                controllerName?.Name.ToString() ?? null,
                id,
                errorMessages,
                controllerName?.Name + "." + actionName,
                IpAddressHelper.Get(context.HttpContext.Request));

            // Setting Result without calling next stops the action from running. The body follows
            // the ValidationProblemDetails shape.
            context.Result = new BadRequestObjectResult(new ValidationProblemDetails(context.ModelState));
            return;
        }

        var resultContext = await next();

        // When the status is 400 and the action returned a BadRequestObjectResult, the filter
        // returns without writing a Swagger call record.
        if (resultContext.HttpContext.Response.StatusCode == StatusCodes.Status400BadRequest
            && resultContext.Result is BadRequestObjectResult)
        {
            return;
        }

        var controller = context.Controller.GetType().GetCustomAttributes(typeof(AuditDisplayNameAttribute), true).FirstOrDefault() as AuditDisplayNameAttribute;
        var action = context.ActionDescriptor.RouteValues["action"];

        // All other outcomes are recorded as a Swagger call with an empty id and an empty comment.
        await _auditService.AddAuditRecord(_user.Login,
            LoggableAction.SwaggerCall,
            controller?.Name.ToString() ?? null,
            string.Empty,
            string.Empty,
            controller?.Name + "." + action,
            IpAddressHelper.Get(context.HttpContext.Request));
    }
}
