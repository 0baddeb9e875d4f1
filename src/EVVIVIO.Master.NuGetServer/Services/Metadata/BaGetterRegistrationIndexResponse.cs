namespace EVVIVIO.Master.NuGetServer.Services.Metadata;

/// <summary>
/// Registration index of one package (NuGet server API, registration resource). Its members
/// come with the NuGet feed work; no caller in the tree reads them.
/// </summary>
public class BaGetterRegistrationIndexResponse
{
}
