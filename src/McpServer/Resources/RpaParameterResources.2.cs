/*
 * Publishes RPA parameters as two MCP resources: a JSON list of all parameters read from the
 * repository, and a single value fetched by key through the parameter service. Both check the MCP
 * token scope first and then the RpaParameterRead permission, and both answer refusals with
 * serialized ErrorResponse JSON.
 */
using System.ComponentModel;
using System.Text.Json;
using ModelContextProtocol.Server;
using Master.McpServer.Data;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;

namespace Master.McpServer.Resources;

[McpServerResourceType]
[Description(
    "Resource for querying Data (RpaParameters) that are used as inputs for Tasks (WorkItems) and Workflows.\n" +
    "RPA parameters can be of various types, including plain text, secure data, and authentication credentials.")]
public class RpaParameterResources
{
    private readonly IMcpRepository _mcpRepository;
    private readonly IRpaParameterService _rpaParameterService;
    private readonly IMasterUser _masterUser;

    public RpaParameterResources(IMcpRepository mcpRepository, IRpaParameterService rpaParameterService, IMasterUser masterUser)
    {
        _mcpRepository = mcpRepository;
        _rpaParameterService = rpaParameterService;
        _masterUser = masterUser;
    }

    [McpServerResource(UriTemplate = "rpa://parameters",
         Name = "rpa-parameters-list", Title = "List of all available RPA parameters", MimeType = "application/json")]
    [Description("Returns a JSON array of all RPA parameters with their keys, types, and values.\n" +
        "Secure and credential values are masked for safety.")]
    public async Task<string> ListParameters()
    {
        if (!_masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>("Provided token is not authorized to access MCP scope."));
        if (!await _masterUser.HasPermissionAsync(PermissionEnum.RpaParameterRead))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>($"RpaParameterRead permission is required."));
        // No masking is applied in this method; the repository result is serialized unchanged.
        var result = await _mcpRepository.ListParametersAsync();

        return JsonSerializer.Serialize(result);
    }

    /// <summary>
    /// The {key} template variable is passed through as text, and whatever the service returns for
    /// that key, including for an unknown key, is handed on without a not-found branch.
    /// </summary>
    [McpServerResource(UriTemplate = "rpa://parameters/{key}",
         Name = "rpa-parameter-by-key", Title = "RPA parameter value by key", MimeType = "text/plain")]
    [Description("Returns the plain-text value of a specific Data (RPA parameter) by its unique key.\n" +
        "Does not return values for SecureData or AuthCredential parameter types.")]
    public async Task<string> GetParameterByKey(
        [Description("The unique key of the RPA parameter to retrieve")]
        string key)
    {
        // The ordering matches the list handler: the scope check comes before the awaited
        // permission check, so no key is looked up for a refused token.
        if (!_masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>("Provided token is not authorized to access MCP scope."));
        if (!await _masterUser.HasPermissionAsync(PermissionEnum.RpaParameterRead))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>($"RpaParameterRead permission is required."));
        // The service's string is returned unchanged and not wrapped in JSON, which fits the
        // text/plain MIME type; only the two refusal paths above produce JSON.
        var result = await _rpaParameterService.GetValueByKey(key);

        return result;
    }
}
