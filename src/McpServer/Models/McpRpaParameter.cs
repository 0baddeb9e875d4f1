using System.ComponentModel;

namespace Master.McpServer.Models;

/// <summary>
/// An RPA parameter (key-value configuration entry). Secure values are masked for safety.
/// </summary>
[Description("An RPA parameter (key-value configuration entry). Secure values are masked for safety.")]
public record McpRpaParameter(
    [property: Description("Unique identifier of the parameter")]
    long Id,

    [property: Description("Unique key used to reference this parameter")]
    string Key,

    [property: Description("Human-readable description of the parameter")]
    string? Description,

    [property: Description("Data type of the parameter (Text, Int, Bool, SecureData, AuthCredential)")]
    string Type,

    [property: Description("Parameter value. Masked as '**********' for SecureData and AuthCredential types")]
    string? Value,

    [property: Description("Name of the access group this parameter belongs to (null if not restricted)")]
    string? AccessGroupName);
