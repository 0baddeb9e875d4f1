namespace EVVIVIO.Master.Common.Extensions;

public static class StreamExtensions
{
    /// <summary>
    /// Reads the stream from its current position to the end.
    /// </summary>
    public static byte[] ToBytes(this Stream stream)
    {
        if (stream is MemoryStream memoryStream && memoryStream.Position == 0)
        {
            return memoryStream.ToArray();
        }

        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }
}
