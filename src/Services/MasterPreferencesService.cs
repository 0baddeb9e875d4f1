/*
 * Exposes the server version, read from the entry assembly's informational version attribute on
 * each get, and the Streaming:AgentsRtsp configuration value.
 */
using Microsoft.Extensions.Configuration;
using EVVIVIO.Master.Common.Services.Abstractions;
using System.Reflection;

namespace Master.Services;

public class MasterPreferencesService : IMasterPreferencesService
{
    public string MasterVersion
    {
        get
        {
            var informationalVersion = Assembly.GetEntryAssembly()
                ?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

            // Keeps only the text before the first hyphen, so "2.4.1-rc.3" yields "2.4.1".
            if (!string.IsNullOrEmpty(informationalVersion))
                return informationalVersion.Split("-")[0]!;

            return string.Empty;
        }
    } 

    /// <summary>
    /// Null when the key is absent from configuration.
    /// </summary>
    public string AgentsRtsp => _configuration["Streaming:AgentsRtsp"];

    private readonly IConfiguration _configuration;

    public MasterPreferencesService(IConfiguration configuration)
    {
        _configuration = configuration;
    }
}
