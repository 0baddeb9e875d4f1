/*
 * Action filter that lets the action run and then replaces whatever result it produced with a
 * redirect to the path given to the attribute constructor.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Master.Attributes;

public class ForceRedirectAttribute : Attribute, IActionFilter
{
    private readonly string _redirectPath;

    public void OnActionExecuting(ActionExecutingContext context)
    {
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
        context.Result = new RedirectResult(_redirectPath);
    }

    public ForceRedirectAttribute(string redirectPath)
    {
        _redirectPath = redirectPath;
    }
}
