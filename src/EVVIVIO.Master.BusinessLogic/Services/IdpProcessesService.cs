/*
 * Manages IDP processes and reads their queue items, templates and image options. Create and
 * update validate the model first and return a resource key naming the problem, or an empty string
 * on success. Only then do they write inside a transaction, storing the trimmed name. Delete
 * removes the process along with the files its queue items referenced. A missing process raises
 * VersionNotFoundException when loading the edit model or changing the status.
 */
using System.Data;
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.IDP.Core.Models.Entities;
using EVVIVIO.Master.IDP.Core.SerializationTypes;
using EVVIVIO.Master.IDP.Core.ViewModels;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// IDP processes: a unique name, the template applied to the documents sent to it, and its state.
/// </summary>
public class IdpProcessesService : IIdpProcessesService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public IdpProcessesService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    /// <summary>
    /// Copies the stored process into the edit model; the image options travel as the raw JSON
    /// string.
    /// </summary>
    public async Task<IdpProcessInputModel> BuildProcessInputModel(long processId)
    {
        var process = await _database.GetByIdAsync<IdpProcess>(processId)
            ?? throw new VersionNotFoundException($"IDP process {processId} not found");
        return new IdpProcessInputModel
        {
            Id = process.Id,
            Name = process.Name,
            TemplateId = process.TemplateId,
            ImageProcessingOptionsJson = process.ImageProcessingString,
        };
    }

    /// <summary>
    /// Lists the newest queue items first, by descending id.
    /// </summary>
    public Task<List<IdpQueueItemViewModel>> BuildQueueItemDetailsViewModel(long processId)
        => _database.QueryAsync<IdpQueueItem, List<IdpQueueItemViewModel>>(q => q
            .Where(i => i.ProcessId == processId)
            .OrderByDescending(i => i.Id)
            .Select(i => new IdpQueueItemViewModel
            {
                IdpQueueItemId = i.Id,
                Guid = i.Guid,
                FileName = i.File.FileName,
                Status = i.Status,
                CreatedDate = i.CreatedDate,
                FinishedDate = i.FinishedDate,
            })
            .ToListAsync());

    /// <summary>
    /// Templates are filtered for the current user and sorted by name; each item's value is the
    /// template id as a string.
    /// </summary>
    public Task<List<SelectListItem>> GetTemplatesSelectList()
        => _database.QueryAsync<IdpTemplate, List<SelectListItem>>(q => q
            .OrderBy(t => t.Name)
            .Select(t => new SelectListItem(t.Name, t.Id.ToString()))
            .ToListAsync(), user: _user);

    public async Task<string> CreateProcess(IdpProcessInputModel model)
    {
        var error = await ValidateAsync(model);
        if (error.Length > 0)
        {
            return error;
        }

        await _database.RunInTransactionAsync(async db =>
        {
            db.Insert(new IdpProcess
            {
                Name = model.Name.Trim(),
                TemplateId = model.TemplateId,
                ImageProcessingString = model.ImageProcessingOptionsJson,
                CreatedOn = DateTime.UtcNow,
            });
            await db.CommitAsync();
        });
        // The empty string tells the caller the save succeeded, matching the empty result of
        // ValidateAsync.
        return "";
    }

    public async Task<string> UpdateProcess(IdpProcessInputModel model)
    {
        var error = await ValidateAsync(model);
        if (error.Length > 0)
        {
            return error;
        }

        // The flag is set inside the transaction callback, so a process deleted between validation
        // and update yields "IdpProcessNotFound" instead of an exception.
        var found = false;
        await _database.RunInTransactionAsync(async db =>
        {
            var process = await db.FindAsync<IdpProcess>(p => p.Id == model.Id);
            if (process == null)
            {
                return;
            }

            found = true;
            process.Name = model.Name.Trim();
            process.TemplateId = model.TemplateId;
            process.ImageProcessingString = model.ImageProcessingOptionsJson;
            process.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync();
        });
        return found ? "" : "IdpProcessNotFound";
    }

    public async Task DeleteProcess(long processId)
    {
        // File ids are collected in a separate query before the transaction, so the referenced
        // files can be found and removed after the process is deleted.
        var fileIds = await _database.QueryAsync<IdpQueueItem, List<long>>(q => q
            .Where(i => i.ProcessId == processId).Select(i => i.FileId).ToListAsync());
        await _database.RunInTransactionAsync(async db =>
        {
            var process = await db.FindAsync<IdpProcess>(p => p.Id == processId, q => q.Include(p => p.QueueItems));
            // A missing process ends the transaction with nothing deleted or committed.
            if (process == null)
            {
                return;
            }

            db.Delete(process);
            foreach (var fileId in fileIds)
            {
                // A file that no longer exists is skipped.
                if (await db.FindAsync<IdpFile>(f => f.Id == fileId) is { } file)
                {
                    db.Delete(file);
                }
            }

            await db.CommitAsync();
        });
    }

    /// <summary>
    /// Unlike the update, a missing process throws here.
    /// </summary>
    public Task SetStatus(long processId, IdpProcessStatus status) => _database.RunInTransactionAsync(async db =>
    {
        var process = await db.FindAsync<IdpProcess>(p => p.Id == processId)
            ?? throw new VersionNotFoundException($"IDP process {processId} not found");
        process.Status = status;
        process.ModifiedOn = DateTime.UtcNow;
        await db.CommitAsync();
    });

    /// <summary>
    /// Matches the name exactly; null when no process has that name.
    /// </summary>
    public Task<long?> GetProcessIdByName(string processName)
        => _database.QueryAsync<IdpProcess, long?>(q => q.Where(p => p.Name == processName).Select(p => (long?)p.Id).FirstOrDefaultAsync());

    public async Task<ImageProcessingOptions?> GetImageProcessingOptionsByTemplateId(long templateId)
    {
        // Options come from the template's sample with the lowest id. No sample or an empty string
        // gives null, and malformed JSON makes the deserializer throw JsonException.
        var options = await _database.QueryAsync<IdpTemplateSample, string?>(q => q
            .Where(s => s.TemplateId == templateId).OrderBy(s => s.Id).Select(s => s.ImageProcessingString).FirstOrDefaultAsync());
        return string.IsNullOrEmpty(options) ? null : JsonSerializer.Deserialize<ImageProcessingOptions>(options);
    }

    /// <summary>
    /// The resource key of what is wrong with the process (empty when nothing is): the name is
    /// taken by another process, or the template does not exist.
    /// </summary>
    private async Task<string> ValidateAsync(IdpProcessInputModel model)
    {
        // A null or whitespace-only name fails first, with the generic key.
        var name = model.Name?.Trim() ?? "";
        if (name.Length == 0)
        {
            return "IdpProcessEnteredValuesAreIncorrect";
        }

        // Another process with the same trimmed name blocks the save. The model's own id is
        // excluded, so saving process 5 under its current name passes.
        if (await _database.HasAnyAsync<IdpProcess>(p => p.Name == name && p.Id != model.Id))
        {
            return "IdpProcessNameAlreadyExists";
        }

        // Last, the template id must exist.
        return await _database.HasAnyAsync<IdpTemplate>(t => t.Id == model.TemplateId) ? "" : "IdpTemplateNotFound";
    }
}
