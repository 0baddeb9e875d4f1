/*
 * Wraps an uploaded form file and checks it before use. TryGetStream opens the upload stream and
 * rejects empty files and files over 1 GiB; its overload can also check the file name's extension.
 * On failure a code string is left in Error.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Http;
using EVVIVIO.Master.BusinessLogic.Specifications;

namespace Master.Services;

/// <summary>
/// Validated controller parameter for receiving a file
/// </summary>
public sealed class FileReceiver : IDisposable
{
    /// <summary>
    /// 2^30 bytes. A file of exactly this size passes, because the check is strictly greater.
    /// </summary>
    private const long OneGb = 1073741824L;

    private string _error;
    private readonly IFormFile _formFile;

    public Stream Stream;

    public string Error => _error;

    public FileReceiver(IFormFile formFile)
    {
        _formFile = formFile ?? throw new ArgumentNullException(nameof(formFile));
    }

    public bool TryGetStream()
    {
        // Assigned before the checks, so the stream stays open even when validation fails and is
        // released only by Dispose.
        Stream = _formFile.OpenReadStream();
        var streamLength = Stream.Length;
        if (streamLength > OneGb)
        {
            _error = "FileSizeExceeds1GbError";
            return false;
        }
        if (streamLength == 0)
        {
            _error = "FileIsNotSpecifiedError";
            return false;
        }
        return true;
    }

    public bool TryGetStream(IFileTypeSettings fileTypeSettings)
    {
        if (!TryGetStream())
        {
            return false;
        }

        if (fileTypeSettings == null)
        {
            return true;
        }

        // The one-argument EndsWith is case-sensitive, so a name that differs from the extension
        // only in letter case is rejected.
        if (!_formFile.FileName.EndsWith(fileTypeSettings.Extension))
        {
            _error = "InvalidFileExtension";
            return false;
        }
        return true;
    }

    public void Dispose()
    {
        if (ReferenceEquals(Stream, Stream.Null))
        {
            return;
        }

        Stream?.Dispose();
    }
}
