using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Reading and staging the files kept in the database (<see cref="StoredFile"/>).
/// </summary>
public static class StoredFiles
{
    /// <summary>
    /// Stages the content of the stream as a new stored file and returns it.
    /// </summary>
    public static async Task<StoredFile> InsertAsync(IMasterUnitOfWork db, Stream stream)
    {
        using var buffer = new MemoryStream();
        await stream.CopyToAsync(buffer);
        var file = new StoredFile { Id = Guid.NewGuid(), Content = buffer.ToArray() };
        db.Insert(file);
        return file;
    }

    public static async Task<Stream> OpenAsync(IMasterDatabaseFactory factory, Guid fileId)
    {
        var content = await factory.QueryAsync<StoredFile, byte[]?>(q => q.Where(f => f.Id == fileId).Select(f => f.Content).FirstOrDefaultAsync())
                      ?? throw new ItemNotFoundException($"File {fileId} not found");
        return new MemoryStream(content, false);
    }

    public static async Task DeleteAsync(IMasterUnitOfWork db, Guid fileId)
    {
        var file = await db.FindAsync<StoredFile>(f => f.Id == fileId);
        if (file != null)
        {
            db.Delete(file);
        }
    }
}
