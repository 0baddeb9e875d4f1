/*
 * Records a last-action time for every request whose identity has a name. Unlike the session and
 * activation middlewares, it does not skip AJAX, API or hub requests. Unknown user names are
 * passed through without an update.
 */
using Microsoft.AspNetCore.Http;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Services.Abstractions;
using System.Threading.Tasks;

namespace Master.Middlewares;

public class UserActivityMiddleware {
    private readonly RequestDelegate _next;

    public UserActivityMiddleware(RequestDelegate next) {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context, IUserReadService userReadService, IUserActivityService userActivityService) {
        
        // The null-conditional on Identity lets requests without an identity reach the next
        // middleware untouched.
        if (!string.IsNullOrEmpty(context.User.Identity?.Name)) {
            
            var user = await userReadService.FindByNameAsync(context.User.Identity.Name);
            
            if (user != null) {
                await userActivityService.UpdateUserLastActionAsync(user.Id);
            }
        }

        await _next(context);
    }
}
