/*
 * Reads and changes the sample documents attached to IDP templates and derives template-wide facts
 * from the JSON structures kept in their TemplateString. Sample queries order by Id, so the
 * current sample is the oldest one, descriptions come back in creation order, and the language
 * comes from the earliest sample that has one. StructuresAsync is shared by the element-name and
 * language queries: it reads the non-null template strings and deserializes each into an
 * IdpTemplateStructure.
 */
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Idp.BusinessLogic;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.IDP.Core.SerializationTypes;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The sample documents of IDP templates; the current sample of a template is its first one.
/// </summary>
public class IdpTemplateSampleService : IIdpTemplateSampleService
{
    private readonly IMasterDatabaseFactory _database;

    public IdpTemplateSampleService(IMasterDatabaseFactory database)
    {
        _database = database;
    }

    /// <summary>
    /// Loads the template and its languages with the sample so callers can reach them without
    /// another query.
    /// </summary>
    public Task<IdpTemplateSample?> GetByIdAsync(long id)
        => _database.GetByIdAsync<IdpTemplateSample>(id, q => q.Include(s => s.Template).ThenInclude(t => t.TemplateLanguages));

    /// <summary>
    /// Oldest sample by Id; a template without samples raises ItemNotFoundException instead of
    /// returning null.
    /// </summary>
    public async Task<IdpTemplateSample> GetCurrentSampleByTemplateIdAsync(long templateId)
        => await _database.QuerySingleAsync<IdpTemplateSample>(q => q.Where(s => s.TemplateId == templateId).OrderBy(s => s.Id).FirstOrDefaultAsync())
            ?? throw new ItemNotFoundException($"IDP template {templateId} has no sample");

    public Task CreateAsync(IdpTemplateSampleModelCreate model) => _database.RunInTransactionAsync(async db =>
    {
        db.Insert(new IdpTemplateSample
        {
            TemplateId = model.TemplateId,
            Description = model.Description,
            TemplateImage = model.TemplateImage,
            TemplateString = model.TemplateString,
            ImageProcessingString = model.ImageProcessingString,
        });
        await db.CommitAsync();
    });

    public Task UpdateAsync(IdpTemplateSampleModelEdit model) => _database.RunInTransactionAsync(async db =>
    {
        // Only the description and the two JSON strings change; TemplateId and TemplateImage keep
        // their stored values.
        var sample = await db.FindAsync<IdpTemplateSample>(s => s.Id == model.Id)
            ?? throw new ItemNotFoundException($"IDP template sample {model.Id} not found");
        sample.Description = model.Description;
        sample.TemplateString = model.TemplateString;
        sample.ImageProcessingString = model.ImageProcessingString;
        await db.CommitAsync();
    });

    public Task DeleteAsync(long id) => _database.RunInTransactionAsync(async db =>
    {
        var sample = await db.FindAsync<IdpTemplateSample>(s => s.Id == id)
            ?? throw new ItemNotFoundException($"IDP template sample {id} not found");
        db.Delete(sample);
        await db.CommitAsync();
    });

    /// <summary>
    /// Maps sample Id to description in Id order; a missing description becomes an empty string.
    /// </summary>
    public Task<Dictionary<long, string>> GetDescriptionsAsync(long templateId)
        => _database.QueryAsync<IdpTemplateSample, Dictionary<long, string>>(q => q
            .Where(s => s.TemplateId == templateId)
            .OrderBy(s => s.Id)
            .ToDictionaryAsync(s => s.Id, s => s.Description ?? ""));

    /// <summary>
    /// Union of text element names over all samples except the excluded one, for example the sample
    /// being edited; null names are dropped and duplicates kept once.
    /// </summary>
    public async Task<List<string>> GetSemanticElementNamesAsync(long templateId, long? excludedSampleId = null)
        => (await StructuresAsync(templateId, excludedSampleId))
            .SelectMany(s => s.TextElements)
            .Select(e => e.Name)
            .OfType<string>()
            .Distinct()
            .ToList();

    public async Task<long> GetLanguageOptionFromJsonAsync(long templateId)
        // The first language stored in a sample; the default language (0) when none is.
        => (await StructuresAsync(templateId, null)).Select(s => s.Language).FirstOrDefault(l => l != null) ?? 0;

    private async Task<List<IdpTemplateStructure>> StructuresAsync(long templateId, long? excludedSampleId)
    {
        // With excludedSampleId null the comparison s.Id != null holds for every row, so no sample
        // is excluded.
        var strings = await _database.QueryAsync<IdpTemplateSample, List<string?>>(q => q
            .Where(s => s.TemplateId == templateId && s.Id != excludedSampleId && s.TemplateString != null)
            .OrderBy(s => s.Id)
            .Select(s => s.TemplateString)
            .ToListAsync());
        // A template string holding the JSON literal null deserializes to null and is dropped by
        // OfType.
        return strings.Select(s => JsonSerializer.Deserialize<IdpTemplateStructure>(s!)).OfType<IdpTemplateStructure>().ToList();
    }
}
