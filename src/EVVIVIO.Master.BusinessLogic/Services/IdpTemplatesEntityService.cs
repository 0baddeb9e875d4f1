/*
 * Creates, edits and deletes IDP template rows together with their ordered language list and, on
 * creation, their samples. Every write runs in its own transaction through the database factory
 * and ends with one commit. Create and update both build languages through the static Languages
 * helper, which turns the selected language ids into rows whose Order is the list position, so
 * order is kept the same way on both paths.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Idp.BusinessLogic;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.IDP.Core.Models.Entities;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Stored IDP templates with their languages (in order) and samples.
/// </summary>
public class IdpTemplatesEntityService : IIdpTemplatesEntityService
{
    private readonly IMasterDatabaseFactory _database;

    public IdpTemplatesEntityService(IMasterDatabaseFactory database)
    {
        _database = database;
    }

    public Task<IdpTemplate?> GetByIdAsync(long id)
        => _database.GetByIdAsync<IdpTemplate>(id, q => q.Include(t => t.TemplateLanguages).Include(t => t.AccessGroup));

    public Task<IdpTemplate?> GetByNameAsync(string name)
        => _database.QuerySingleAsync<IdpTemplate>(q => q.FirstOrDefaultAsync(t => t.Name == name), q => q.Include(t => t.TemplateLanguages));

    public async Task<IdpTemplate> CreateAsync(IdpTemplateModel model)
    {
        // Samples given with the model are built as children of the new template and go into the
        // same insert.
        var template = new IdpTemplate
        {
            Name = model.Name,
            Description = model.Description,
            AccessGroupId = model.AccessGroupId,
            CreatedOn = DateTime.UtcNow,
            TemplateLanguages = Languages(model.SelectedLanguages),
            TemplateSamples = model.Samples.Select(s => new IdpTemplateSample
            {
                Description = s.Description,
                TemplateImage = s.TemplateImage,
                TemplateString = s.TemplateString,
                ImageProcessingString = s.ImageProcessingString,
            }).ToList(),
        };
        await _database.RunInTransactionAsync(async db =>
        {
            db.Insert(template);
            await db.CommitAsync();
        });
        // Returned after the commit, so the caller gets the same instance that was inserted.
        return template;
    }

    public Task UpdateAsync(IdpTemplateModel model) => _database.RunInTransactionAsync(async db =>
    {
        var template = await db.FindAsync<IdpTemplate>(t => t.Id == model.Id, q => q.Include(t => t.TemplateLanguages))
            ?? throw new ItemNotFoundException($"IDP template {model.Id} not found");
        template.Name = model.Name;
        template.Description = model.Description;
        template.AccessGroupId = model.AccessGroupId;
        template.ModifiedOn = DateTime.UtcNow;
        // ToList takes a snapshot before the loop deletes; every stored language is removed and
        // the selection rebuilt in full, so reordering or dropping a language needs no diff.
        foreach (var language in template.TemplateLanguages.ToList())
        {
            db.Delete(language);
        }

        template.TemplateLanguages = Languages(model.SelectedLanguages);
        await db.CommitAsync();
    });

    public Task DeleteAsync(long id) => _database.RunInTransactionAsync(async db =>
    {
        // Languages and samples are loaded with the template so they are tracked when the template
        // is deleted.
        var template = await db.FindAsync<IdpTemplate>(t => t.Id == id, q => q.Include(t => t.TemplateLanguages).Include(t => t.TemplateSamples))
            ?? throw new ItemNotFoundException($"IDP template {id} not found");
        db.Delete(template);
        await db.CommitAsync();
    });

    /// <summary>
    /// True when any IDP process refers to the template.
    /// </summary>
    public Task<bool> UsingInProcessAsync(long id) => _database.HasAnyAsync<IdpProcess>(p => p.TemplateId == id);

    public Task<int> CountSamplesAsync(long templateId) => _database.CountAsync<IdpTemplateSample>(s => s.TemplateId == templateId);

    /// <summary>
    /// Order is the zero-based list position: selected [5, 2] becomes (5, 0) and (2, 1).
    /// </summary>
    private static List<IdpTemplateLanguage> Languages(List<long> languages)
        => languages.Select((l, i) => new IdpTemplateLanguage { LanguageOptionId = l, Order = i }).ToList();
}
