using EVVIVIO.Master.Common.Filters;
using Microsoft.AspNetCore.Http;

namespace EVVIVIO.Master.BusinessLogic.Services.Extensions;

/// <summary>
/// The page settings of the current request (stored in HttpContext.Items by the page cookies
/// middleware).
/// </summary>
public static class HttpContextRequestSettingsExtensions
{
    private const string RequestSettingsKey = "RequestSettings";

    /// <summary>
    /// Null when nothing was stored for this request.
    /// </summary>
    public static RequestSettings? GetRequestSettings(this HttpContext context)
        => context.Items.TryGetValue(RequestSettingsKey, out var value) ? value as RequestSettings : null;

    public static void SetRequestSettings(this HttpContext context, RequestSettings requestSettings)
        => context.Items[RequestSettingsKey] = requestSettings;
}
