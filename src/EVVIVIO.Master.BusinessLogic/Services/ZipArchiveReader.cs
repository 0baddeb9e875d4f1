using System.IO.Compression;
using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Lists the files of a stored package archive.
/// </summary>
public class ZipArchiveReader
{
    private readonly Stream _archive;

    /// <exception cref="NotSupportedException">the file type is not an archive this reader opens</exception>
    public ZipArchiveReader(Stream archive, FileType fileType)
    {
        if (fileType != FileType.Zip)
        {
            throw new NotSupportedException($"File type {fileType} is not supported");
        }

        _archive = archive;
    }

    /// <summary>
    /// Full names of the archive's file entries (folders left out), in archive order; disposes the stream.
    /// </summary>
    public List<string> GetEntries()
    {
        using var archive = new ZipArchive(_archive, ZipArchiveMode.Read);
        return archive.Entries.Where(e => !e.FullName.EndsWith('/')).Select(e => e.FullName).ToList();
    }
}
