using Microsoft.Extensions.Configuration;

namespace EVVIVIO.Master.Common.Extensions;

public static class ConfigurationExtensions
{
    /// <summary>
    /// True when several nodes share state through Redis ("Cluster:Enabled").
    /// </summary>
    public static bool IsCluster(this IConfiguration configuration)
        => configuration.GetValue<bool>("Cluster:Enabled");

    /// <summary>
    /// The Redis connection string, "ConnectionStrings:RedisConnection" (the one the distributed
    /// cache uses too).
    /// </summary>
    public static string? GetRedisConnectionString(this IConfiguration configuration)
        => configuration.GetConnectionString("RedisConnection");

    /// <summary>
    /// The RTSP server address agents stream to ("Streaming:AgentsRtsp"); empty when streaming
    /// through an RTSP server is off.
    /// </summary>
    public static string? GetRtspConnectionString(this IConfiguration configuration)
        => configuration["Streaming:AgentsRtsp"];
}
