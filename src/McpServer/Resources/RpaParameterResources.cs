using System.ComponentModel;
using System.Text.Json;
using Master.McpServer.Data;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;

namespace Master.McpServer.Resources;

/// <summary>
/// Resource for querying Data (RpaParameters) that are used as inputs for Tasks (WorkItems) and Workflows.
/// RPA parameters can be of various types, including plain text, secure data, and authentication credentials.
/// </summary>
[McpServerResourceType]
[Description("Resource for querying Data (RpaParameters) that are used as inputs for Tasks (WorkItems) and Workflows.\r\nRPA parameters can be of various types, including plain text, secure data, and authentication credentials.")]
public class RpaParameterResources(IMcpRepository mcpRepository, IRpaParameterService rpaParameterService, IMasterUser masterUser)
{
    /// <summary>
    /// Lists all available RpaParameters as a JSON array.
    /// </summary>
    [McpServerResource(UriTemplate = "rpa://parameters", Name = "rpa-parameters-list", Title = "List of all available RPA parameters", MimeType = "application/json")]
    [Description("Returns a JSON array of all RPA parameters with their keys, types, and values.\r\nSecure and credential values are masked for safety.")]
    public async Task<string> ListParameters()
    {
        // Scope is checked before the permission lookup. A token without the MCP scope is refused
        // regardless of what the user may read.
        if (!masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new { Error = "Provided token is not authorized to access MCP scope." });
        }

        // Both parameter resources share RpaParameterRead. Reading one value needs no other
        // permission.
        if (!await masterUser.HasPermissionAsync(PermissionEnum.RpaParameterRead))
        {
            return JsonSerializer.Serialize(new { Error = "RpaParameterRead permission is required." });
        }

        // The list comes from the MCP repository, while the single value below is read through the
        // parameter service instead.
        var parameters = await mcpRepository.ListParametersAsync();

        return JsonSerializer.Serialize(parameters);
    }

    /// <summary>
    /// Gets the value of a specific RpaParameter by key.
    /// </summary>
    /// <param name="key">The unique parameter key to query</param>
    [McpServerResource(UriTemplate = "rpa://parameters/{key}", Name = "rpa-parameter-by-key", Title = "RPA parameter value by key", MimeType = "text/plain")]
    [Description("Returns the plain-text value of a specific Data (RPA parameter) by its unique key.\r\nDoes not return values for SecureData or AuthCredential parameter types.")]
    public async Task<string> GetParameterByKey([Description("The unique key of the RPA parameter to retrieve")] string key)
    {
        if (!masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new { Error = "Provided token is not authorized to access MCP scope." });
        }

        if (!await masterUser.HasPermissionAsync(PermissionEnum.RpaParameterRead))
        {
            return JsonSerializer.Serialize(new { Error = "RpaParameterRead permission is required." });
        }

        // The value is returned without JSON serialization, matching the text/plain MIME type
        // declared for this resource. Only the two refusals above come back as JSON.
        var parameterValue = await rpaParameterService.GetValueByKey(key, null);

        return parameterValue;
    }
}
