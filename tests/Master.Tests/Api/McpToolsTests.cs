/*
 * Checks that launching a work item through the MCP tools is refused, with a JSON message, when
 * the token lacks the MCP scope or the user lacks execute permission. Each test builds the tools
 * with stubbed services and compares the Message property of the returned JSON.
 */
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using Master.McpServer.Data;
using Master.McpServer.Tools;
using Xunit;

namespace Master.Tests.Api;

public class McpToolsTests
{
    /// <summary>
    /// Only the token scopes and the permission answer vary between tests. The other two services
    /// get stubs with no members configured.
    /// </summary>
    private static WorkItemTools Tools(PatScope[] scopes, bool permitted) => new(
        Fake<IUserWorksService>.With(new()),
        Fake<IMcpRepository>.With(new()),
        Fake<IMasterUser>.With(new()
        {
            ["GetUserTokenScopes"] = _ => scopes.ToHashSet(),
            ["HasPermissionAsync"] = _ => Task.FromResult(permitted),
        }));

    /// <summary>
    /// GetProperty throws when the root has no Message property, so a reply of another shape fails
    /// the test instead of passing.
    /// </summary>
    private static string Message(string json) =>
        JsonDocument.Parse(json).RootElement.GetProperty("Message").GetString()!;

    [Fact]
    public async Task A_token_without_the_mcp_scope_launches_nothing()
    {
        // Permission is granted here, so only the missing Mcp scope can cause the refusal.
        var json = await Tools([PatScope.Nuget], permitted: true).LaunchWorkItem(1, CancellationToken.None);

        Assert.Equal("Provided token is not authorized to access MCP scope.", Message(json));
    }

    [Fact]
    public async Task An_mcp_token_of_a_user_without_execute_permission_launches_nothing()
    {
        // The token carries the Mcp scope, so the refusal can come only from the denied
        // permission.
        var json = await Tools([PatScope.Mcp], permitted: false).LaunchWorkItem(1, CancellationToken.None);

        Assert.Equal("WorkDefinitionExecute permission is required.", Message(json));
    }
}
