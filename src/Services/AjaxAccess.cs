using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Master.Services;

/// <summary>
/// Lets only script requests (X-Requested-With: XMLHttpRequest) reach the action; others get 400.
/// </summary>
public sealed class AjaxAccess : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        if (context.HttpContext.Request.Headers.XRequestedWith != "XMLHttpRequest")
        {
            context.Result = new BadRequestResult();
        }
    }
}
