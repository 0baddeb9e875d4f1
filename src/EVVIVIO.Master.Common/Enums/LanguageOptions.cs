namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// Recognition languages of an IDP template. Stored as numbers.
/// No caller names a member yet.
/// </summary>
public enum LanguageOptions
{
}
