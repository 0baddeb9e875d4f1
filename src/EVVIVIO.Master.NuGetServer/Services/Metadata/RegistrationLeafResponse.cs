namespace EVVIVIO.Master.NuGetServer.Services.Metadata;

/// <summary>
/// Registration leaf of one package version (NuGet server API, registration resource). Its
/// members come with the NuGet feed work; no caller in the tree reads them.
/// </summary>
public class RegistrationLeafResponse
{
}
