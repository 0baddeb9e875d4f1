/*
 * Stores an uploaded document's bytes and file name as an IdpFile row in its own transaction and
 * returns that same instance, the kind of object the queue's AddItem takes.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.IDP.Core.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Keeps the documents sent for IDP recognition in the database.
/// </summary>
public class IdpStorageService : IIdpStorageService
{
    private readonly IMasterDatabaseFactory _database;

    public IdpStorageService(IMasterDatabaseFactory database)
    {
        _database = database;
    }

    public async Task<IdpFile> UploadFileAsync(byte[] content, string fileName)
    {
        var file = new IdpFile { FileName = fileName, Content = content };
        await _database.RunInTransactionAsync(async db =>
        {
            db.Insert(file);
            await db.CommitAsync();
        });
        return file;
    }
}
