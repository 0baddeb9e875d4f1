/*
 * Applies IDP templates to one page. ApplyTemplate loads the template and its samples, checks the
 * user's access group, reads the file as the first PDF page or as an OCR image, and picks the
 * sample structure whose anchors all occur. FindOffset then places that structure on the page from
 * its first anchor. Result reads each field and table area shifted by that offset and always
 * returns the page image as base64. The test, preview, word-position and table methods reuse the
 * same readers without the database or the access check.
 */
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.IDP.Core.SerializationTypes;
using EVVIVIO.Master.IDP.Core.SerializationTypes.Table;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Recognition with IDP templates over the words of a document: the text layer of a PDF page, or
/// the words that OCR finds on a scanned image (after the image processing options of the template's
/// first sample). A document fits the sample of the template whose anchor texts it contains, and
/// each field of that sample takes the words inside its area (moved by the offset at which the first
/// anchor was found), and each table area is split into cells the same way.
/// </summary>
public class IdpTemplatesService : IIdpTemplatesService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public IdpTemplatesService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public async Task<IdpTemplateResult?> ApplyTemplate(long templateId, string extension, byte[] file)
    {
        // An unknown id throws rather than returning null. The samples are included because both
        // the processing options and the structures are read from them.
        var template = await _database.GetByIdAsync<IdpTemplate>(templateId, q => q.Include(t => t.TemplateSamples))
            ?? throw new ItemNotFoundException($"IDP template {templateId} not found");
        // A template outside the user's access groups gives null rather than an exception, so
        // callers see null here as well as a result.
        if (!await _user.CheckAccessGroupAsync(template.AccessGroupId))
        {
            return null;
        }

        // Only the first sample by id with non-empty options sets the image processing, and it
        // applies to every structure compared below.
        var options = template.TemplateSamples.OrderBy(s => s.Id).Select(s => s.ImageProcessingString).FirstOrDefault(o => !string.IsNullOrEmpty(o));
        // A PDF is known by its extension or by its content, and only its first page (index 0) is
        // read.
        var page = ReadDocument(file, string.Equals(extension, ".pdf", StringComparison.OrdinalIgnoreCase) || PdfReader.IsPdf(file),
            options == null ? null : JsonSerializer.Deserialize<ImageProcessingOptions>(options));
        // Samples with empty structure text become null and are dropped by OfType, which also
        // drops any text that deserializes to null.
        var structures = template.TemplateSamples.OrderBy(s => s.Id)
            .Select(s => string.IsNullOrEmpty(s.TemplateString) ? null : JsonSerializer.Deserialize<IdpTemplateStructure>(s.TemplateString))
            .OfType<IdpTemplateStructure>();
        // Of the structures whose anchors all occur, the one with the most anchors wins.
        // OrderByDescending is stable, so a tie goes to the lowest sample id. A structure with no
        // anchors always matches at (0, 0) but ranks last.
        var best = structures
            .Select(s => (Structure: s, Offset: FindOffset(s, page.Words)))
            .Where(m => m.Offset != null)
            .OrderByDescending(m => m.Structure.Anchors.Count)
            .FirstOrDefault();
        // With no match, best is the default tuple, so Structure and Offset are both null and the
        // result holds only the image with empty element lists.
        return Result(page, best.Structure, best.Offset);
    }

    public IdpTemplateResult TestTemplate(IdpTemplateStructure templateStructure, List<LanguageOptions> languages, ImageProcessingOptions? imageProcessingOptions, byte[] image)
    {
        var page = ReadDocument(image, PdfReader.IsPdf(image), imageProcessingOptions);
        return Result(page, templateStructure, FindOffset(templateStructure, page.Words));
    }

    public IdpPreviewImageResponse PreviewImageProcessing(IdpTemplateStructure templateStructure, ImageProcessingOptions? imageProcessingOptions, byte[] image)
    {
        var (png, width, height) = ImageReader.Process(image, imageProcessingOptions);
        return new IdpPreviewImageResponse { ResultImageBase64Data = Convert.ToBase64String(png), ResultImageWidth = width, ResultImageHeight = height };
    }

    public List<IdpTextElement> GetWordPositions(byte[] image, List<LanguageOptions> languages, ImageProcessingOptions? imageProcessingOptions)
        => ReadDocument(image, PdfReader.IsPdf(image), imageProcessingOptions).Words;

    public IdpTableLayout RecognizeTableLayout(byte[] image, IdpTablePropsElement tableProperties)
        => ImageReader.ReadTable(ReadDocument(image, PdfReader.IsPdf(image), null).Words, tableProperties);

    public string GetImageFromPdf(byte[] pdf, int? pageNumber = null) => Convert.ToBase64String(GetImageBytesFromPdf(pdf, pageNumber));

    /// <summary>
    /// pageNumber counts from 1 and is turned into a zero-based index; null reads the first page.
    /// </summary>
    public byte[] GetImageBytesFromPdf(byte[] pdf, int? pageNumber = null) => PdfReader.ReadPage(pdf, (pageNumber ?? 1) - 1).Png;

    private static (byte[] Png, int Width, int Height, List<IdpTextElement> Words) ReadDocument(byte[] file, bool isPdf, ImageProcessingOptions? options)
        => isPdf ? PdfReader.ReadPage(file, 0) : ImageReader.ReadImage(file, options);

    private static IdpTemplateResult Result((byte[] Png, int Width, int Height, List<IdpTextElement> Words) page, IdpTemplateStructure? structure, (int X, int Y)? offset) => new()
    {
        TextElements = structure == null || offset == null ? [] : ReadFields(structure, page.Words, offset.Value),
        TableElements = structure == null || offset == null ? [] : structure.TableElements.Select(table => new IdpTableElement
        {
            Cells = ImageReader.ReadTable(page.Words, new IdpTablePropsElement { Name = table.Name, X = table.X + offset.Value.X, Y = table.Y + offset.Value.Y, Width = table.Width, Height = table.Height }).Cells,
        }).ToList(),
        ResultImageBase64Data = Convert.ToBase64String(page.Png),
        ResultImageWidth = page.Width,
        ResultImageHeight = page.Height,
    };

    /// <summary>
    /// How far the document is moved against the sample (from the first anchor), or null when the
    /// document lacks one of the anchors.
    /// </summary>
    private static (int X, int Y)? FindOffset(IdpTemplateStructure structure, List<IdpTextElement> words)
    {
        (int X, int Y)? offset = null;
        foreach (var anchor in structure.Anchors)
        {
            var found = FindText(anchor.Text, words);
            if (found == null)
            {
                return null;
            }

            // Only the first anchor sets the offset; later anchors just have to be found. For
            // example, an anchor at (100, 50) found at (110, 45) moves every area by (10, -5).
            offset ??= (found.X - anchor.X, found.Y - anchor.Y);
        }

        // A structure without anchors is used unmoved.
        return offset ?? (0, 0);
    }

    /// <summary>
    /// The first word of the first run of words that reads as the text (case and blanks aside).
    /// </summary>
    private static IdpTextElement? FindText(string? text, List<IdpTextElement> words)
    {
        // Splitting on null separators cuts at any whitespace, so "Invoice  No" becomes two parts
        // and matches the consecutive words "INVOICE" and "no".
        var parts = (text ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            // Blank anchor text never matches, so a structure with such an anchor fails FindOffset
            // as a whole.
            return null;
        }

        // The bound keeps the whole run inside the list; a list with fewer words than parts never
        // matches.
        for (var i = 0; i + parts.Length <= words.Count; i++)
        {
            if (parts.Select((p, j) => string.Equals(p, words[i + j].Text, StringComparison.OrdinalIgnoreCase)).All(equal => equal))
            {
                return words[i];
            }
        }

        return null;
    }

    private static List<IdpTextElement> ReadFields(IdpTemplateStructure structure, List<IdpTextElement> words, (int X, int Y) offset)
        => structure.TextElements.Select(field =>
        {
            // The field's sample area shifted by the offset; it is also the position reported for
            // the field.
            int left = field.X + offset.X, top = field.Y + offset.Y;
            // A word belongs to the field when its middle, taken with integer halves, lies inside
            // the area, edges included. A word crossing the border counts on the side of its
            // centre, and the words keep their reading order when joined.
            var inside = words.Where(w => w.X + w.Width / 2 >= left && w.X + w.Width / 2 <= left + field.Width
                && w.Y + w.Height / 2 >= top && w.Y + w.Height / 2 <= top + field.Height);
            return new IdpTextElement
            {
                Name = field.Name,
                Text = string.Join(" ", inside.Select(w => w.Text)),
                X = left,
                Y = top,
                Width = field.Width,
                Height = field.Height,
            };
        }).ToList();
}
