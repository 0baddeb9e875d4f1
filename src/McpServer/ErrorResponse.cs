namespace Master.McpServer;

/// <summary>
/// What an MCP resource answers when it refuses a request or finds nothing.
/// </summary>
public record ErrorResponse<T>(T Error);
