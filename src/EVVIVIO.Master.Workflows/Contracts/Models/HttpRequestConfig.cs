namespace EVVIVIO.Master.Workflows.Contracts.Models;

/// <summary>
/// Settings of the HTTP request activity.
/// </summary>
public static class HttpRequestConfig
{
    /// <summary>
    /// The media type of a content type; "text/plain" when it is undefined.
    /// </summary>
    public static string GetContentTypeString(HttpRequestContentType contentType) => contentType switch
    {
        HttpRequestContentType.Json => "application/json",
        HttpRequestContentType.Xml => "application/xml",
        HttpRequestContentType.FormUrlEncoded => "application/x-www-form-urlencoded",
        _ => "text/plain",
    };
}
