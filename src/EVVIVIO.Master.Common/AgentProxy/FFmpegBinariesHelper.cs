namespace EVVIVIO.Master.Common.AgentProxy;

/// <summary>
/// Finds the FFmpeg program that agent monitoring decodes the agents' screens with.
/// </summary>
public static class FFmpegBinariesHelper
{
    /// <summary>
    /// The folder holding the ffmpeg program; null until RegisterFFmpegBinaries found it.
    /// </summary>
    public static string? RootPath { get; private set; }

    /// <summary>
    /// Looks for ffmpeg in the "ffmpeg" folder beside the program, then on the PATH; throws when it
    /// is in neither.
    /// </summary>
    public static void RegisterFFmpegBinaries()
    {
        var name = OperatingSystem.IsWindows() ? "ffmpeg.exe" : "ffmpeg";
        var folders = new[] { Path.Combine(AppContext.BaseDirectory, "ffmpeg") }
            .Concat((Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries));
        RootPath = folders.FirstOrDefault(folder => File.Exists(Path.Combine(folder, name)))
            ?? throw new FileNotFoundException("FFmpeg was not found beside the program nor on the PATH.", name);
    }
}
