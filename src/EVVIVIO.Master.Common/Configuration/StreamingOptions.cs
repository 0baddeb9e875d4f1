namespace EVVIVIO.Master.Common.Configuration;

/// <summary>
/// Agent screen streaming, bound from the "Streaming" configuration section.
/// </summary>
public class StreamingOptions
{
    /// <summary>
    /// Address of the RTSP server agents stream to.
    /// </summary>
    public string AgentsRtsp { get; set; }

    public int FrameRate { get; set; }

    /// <summary>
    /// Name of this node in a cluster; a generated one is used when empty.
    /// </summary>
    public string NodeId { get; set; }
}
