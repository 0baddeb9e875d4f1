namespace EVVIVIO.Master.Workflows.Contracts.Models;

/// <summary>
/// Body content types the HTTP request activity offers; the dropdown leaves out Undefined.
/// </summary>
public enum HttpRequestContentType
{
    Undefined,
    Json,
    Xml,
    PlainText,
    FormUrlEncoded,
}
