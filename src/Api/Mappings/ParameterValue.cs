namespace Master.Api.Mappings;

/// <summary>
/// A parameter value made readable for the secret API: the plain value, or a credential's login
/// and password.
/// </summary>
public sealed class ParameterValue
{
    public string? Value { get; set; }

    public string? AuthLogin { get; set; }

    public string? AuthPassword { get; set; }
}
