namespace EVVIVIO.Master.Workflows.Contracts.Models;

/// <summary>
/// HTTP methods the HTTP request activity offers; the dropdown leaves out Undefined.
/// </summary>
public enum HttpRequestMethod
{
    Undefined,
    Get,
    Post,
    Put,
    Patch,
    Delete,
}
