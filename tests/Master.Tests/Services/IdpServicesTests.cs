/*
 * Exercises document recognition end to end against the shared test database. A PDF builder draws
 * words at known points, a two-sample template is stored, and then shifted documents are read in
 * several ways: by direct template application, by OCR of rendered images, by table splitting,
 * through the image-processing preview and through the processing queue. Each test instance moves
 * the process working directory to the temp folder in its field initializer and restores it in
 * Dispose, so every test runs away from the program directory. The database is initialised before
 * any template or process is stored.
 */
using System.Text;
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Idp.BusinessLogic;
using EVVIVIO.Master.IDP.Core.SerializationTypes;
using EVVIVIO.Master.IDP.Core.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using static Master.Tests.Services.WorkTests;

namespace Master.Tests.Services;

[Collection("Database")]
public class IdpServicesTests(DatabaseFixture fixture) : IDisposable
{
    /// <summary>
    /// The tests run in another working directory than the program's, as a server started from
    /// elsewhere does (the OCR models lie next to the program).
    /// </summary>
    private readonly string _directory = SwapDirectory(Path.GetTempPath());

    /// <summary>
    /// Restores the directory saved by the field initializer; the value returned here, the temp
    /// path, is discarded.
    /// </summary>
    public void Dispose() => SwapDirectory(_directory);

    /// <summary>
    /// Sets the process-wide current directory and returns the one it replaced, so one helper
    /// serves both the switch and the restore.
    /// </summary>
    private static string SwapDirectory(string directory)
    {
        var previous = Environment.CurrentDirectory;
        Environment.CurrentDirectory = directory;
        return previous;
    }

    /// <summary>
    /// Looked up in the fixture's container on each use rather than kept in a field.
    /// </summary>
    private IMasterDatabaseFactory Factory => fixture.Services.GetRequiredService<IMasterDatabaseFactory>();

    /// <summary>
    /// One recognizer shared by all tests for reading words, rendering pages and applying
    /// templates, built with the fixture's factory and the user from TestUser.Create(true).
    /// </summary>
    private readonly IdpTemplatesService _recognizer = new(fixture.Services.GetRequiredService<IMasterDatabaseFactory>(), TestUser.Create(true));

    /// <summary>
    /// A PDF with one page per entry, each page showing its texts (Helvetica 12) at the given points.
    /// </summary>
    internal static byte[] Pdf(params (string Text, int X, int Y)[][] pages)
    {
        // Object numbers are list index plus one: 1 is the catalog, 2 is left empty and filled
        // after the loop once every page number is known, and 3 is the Helvetica font each page
        // names /F1.
        var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
        var kids = new List<string>();
        foreach (var texts in pages)
        {
            // One text object per word, placed with Td in PDF units from the page's lower left
            // corner. Words go unescaped into a literal string, so they must be plain ASCII
            // without parentheses or backslashes.
            var content = string.Concat(texts.Select(t => $"BT /F1 12 Tf {t.X} {t.Y} Td ({t.Text}) Tj ET\n"));
            // /Length counts characters, which equals bytes only because the whole file is
            // ASCII-encoded at the end.
            objects.Add($"<< /Length {content.Length} >>\nstream\n{content}endstream");
            // After the stream is added, objects.Count is the stream's own number, so the page
            // points at it. For the first page the stream is object 4 and the page object 5; for
            // the second they are 6 and 7. Every page is 300 by 200 points.
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 200] /Contents {objects.Count} 0 R /Resources << /Font << /F1 3 0 R >> >> >>");
            // objects.Count now equals the page object's number.
            kids.Add($"{objects.Count} 0 R");
        }

        // Fills object 2 with the page list, for two pages "[5 0 R 7 0 R] /Count 2".
        objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Count; i++)
        {
            // Byte offset at which object i+1 begins, taken before it is appended; the
            // cross-reference table must point at these exact positions.
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }

        // Offset of the xref keyword, written after startxref so a reader can find the table.
        var xref = pdf.Length;
        // The entry count includes the free entry 0 with generation 65535 ahead of the real
        // objects.
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        // Offsets are zero-padded to ten digits, all in generation 0, in object order.
        offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    /// <summary>
    /// A template of two samples: a receipt (anchor RECEIPT) and an invoice (anchor INVOICE, field
    /// Number over the number drawn on the invoice sample).
    /// </summary>
    private async Task<long> CreateInvoiceTemplateAsync(string name)
    {
        // The database is initialised in a short-lived scope before the template is stored.
        using (var scope = fixture.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
        }

        // Word boxes come from the recognizer itself, so the field box uses the same units and
        // coordinates the recognizer uses when applying the template.
        var words = _recognizer.GetWordPositions(Pdf([("INVOICE", 20, 170), ("12345", 100, 140)]), [], null);
        var (anchor, number) = (words.Single(w => w.Text == "INVOICE"), words.Single(w => w.Text == "12345"));
        // The Number box starts 10 units left of and above the drawn number and ends 50 to its
        // right and 10 below it, which leaves room for another number of similar width.
        var invoice = new IdpTemplateStructure
        {
            Anchors = [anchor],
            TextElements = [new IdpTextElement { Name = "Number", X = number.X - 10, Y = number.Y - 10, Width = number.Width + 60, Height = number.Height + 20 }],
        };
        // The receipt anchor sits where INVOICE does, and its Total box covers the whole 600 by
        // 400 area. Only the anchor text separates the two samples, and a match on the receipt
        // would yield a Total field instead of Number.
        var receipt = new IdpTemplateStructure
        {
            Anchors = [new IdpTextElement { Text = "RECEIPT", X = anchor.X, Y = anchor.Y }],
            TextElements = [new IdpTextElement { Name = "Total", X = 0, Y = 0, Width = 600, Height = 400 }],
        };
        // Samples are stored as serialized structures with the receipt first, so a choice that
        // stopped at the first sample would fail these tests.
        var template = await new IdpTemplatesEntityService(Factory).CreateAsync(new IdpTemplateModel
        {
            Name = name,
            Samples =
            [
                new IdpTemplateSampleViewModel { Description = "receipt", TemplateString = JsonSerializer.Serialize(receipt) },
                new IdpTemplateSampleViewModel { Description = "invoice", TemplateString = JsonSerializer.Serialize(invoice) },
            ],
        });
        return template.Id;
    }

    [Fact]
    public async Task AMovedDocumentIsReadWithTheSampleWhoseAnchorItContains()
    {
        var templateId = await CreateInvoiceTemplateAsync("idp-invoices");

        // The same layout, 30 points to the right and 20 lower, with another number.
        var result = await _recognizer.ApplyTemplate(templateId, ".pdf", Pdf([("INVOICE", 50, 150), ("67890", 130, 120), ("Other", 200, 20)]));

        // A single field shows that the invoice sample was chosen. Its Number box, moved 30 right
        // and 20 lower with the anchor, picks up 67890 but not the word Other at 200,20.
        var field = Assert.Single(result!.TextElements);
        Assert.Equal(("Number", "67890"), (field.Name, field.Text));
        // The result image is reported as 600 by 400 for the 300 by 200 point page.
        Assert.Equal((600, 400), (result.ResultImageWidth, result.ResultImageHeight));
    }

    [Fact]
    public async Task AScannedImageIsReadByOcrWithTheSampleWhoseAnchorItContains()
    {
        var templateId = await CreateInvoiceTemplateAsync("idp-scanned-invoices");
        // A PNG drawn from the page has no text layer: its words come from OCR.
        var scan = _recognizer.GetImageBytesFromPdf(Pdf([("INVOICE", 50, 150), ("67890", 130, 120)]));

        // The .png extension sends the bytes down the image path, where words come from OCR while
        // the working directory is still the temp folder.
        var result = await _recognizer.ApplyTemplate(templateId, ".png", scan);

        var field = Assert.Single(result!.TextElements);
        Assert.Equal(("Number", "67890"), (field.Name, field.Text));
    }

    [Fact]
    public void ATableAreaIsSplitIntoRowsAndColumnsByTheRecognizedWords()
    {
        var scan = _recognizer.GetImageBytesFromPdf(Pdf([("Item", 20, 170), ("Price", 200, 170), ("Apples", 20, 140), ("12", 200, 140), ("Pears", 20, 110), ("30", 200, 110)]));

        // The area 0,0,600,400 covers the whole rendered page.
        var layout = _recognizer.RecognizeTableLayout(scan, new() { X = 0, Y = 0, Width = 600, Height = 400 });

        // Two row borders separate three rows and one column border separates two columns. Cells
        // come out row by row, left to right, with the header line as row 0.
        Assert.Equal(2, layout.RowBorders.Count);
        Assert.Single(layout.ColumnBorders);
        Assert.Equal(["0:0 Item", "0:1 Price", "1:0 Apples", "1:1 12", "2:0 Pears", "2:1 30"], layout.Cells.Select(c => $"{c.Row}:{c.Column} {c.Text}"));
    }

    [Fact]
    public void ATableAreaOfTheTemplateIsReadIntoCellsOfAMovedDocument()
    {
        var anchor = _recognizer.GetWordPositions(Pdf([("INVOICE", 20, 170)]), [], null).Single();
        // The table starts at the anchor's bottom edge, so once it moves with the anchor it leaves
        // out the INVOICE line and holds only the item rows.
        var structure = new IdpTemplateStructure
        {
            Anchors = [anchor],
            TableElements = [new() { Name = "Items", X = 0, Y = anchor.Y + anchor.Height, Width = 500, Height = 200 }],
        };

        // The same layout, 30 points to the right and 20 lower.
        var result = _recognizer.TestTemplate(structure, [], null, Pdf([("INVOICE", 50, 150), ("Apples", 50, 120), ("12", 230, 120), ("Pears", 50, 90), ("30", 230, 90)]));

        // Rows are counted from the first item line, so Apples is row 0. The template is applied
        // straight from its structure without being stored.
        Assert.Equal(["0:0 Apples", "0:1 12", "1:0 Pears", "1:1 30"], Assert.Single(result.TableElements).Cells.Select(c => $"{c.Row}:{c.Column} {c.Text}"));
    }

    [Fact]
    public void ThePreviewShowsTheImageAsTheProcessingOptionsLeaveIt()
    {
        var scan = _recognizer.GetImageBytesFromPdf(Pdf([("INVOICE", 50, 150)]));

        // Grayscale, binarize and deskew are all switched on, and the processed image comes back
        // base64-encoded.
        var preview = _recognizer.PreviewImageProcessing(new(), new ImageProcessingOptions { Grayscale = true, Binarize = true, Deskew = true }, scan);

        using var image = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.Rgba32>(Convert.FromBase64String(preview.ResultImageBase64Data!));
        var values = new HashSet<byte>();
        // Collects every distinct red value over all pixels of all rows.
        image.ProcessPixelRows(rows => { for (var y = 0; y < rows.Height; y++) foreach (var p in rows.GetRowSpan(y)) values.Add(p.R); });
        // Binarization must leave only pure black and white; Order sorts the set so it compares as
        // 0 then 255.
        Assert.Equal(new byte[] { 0, 255 }, values.Order());
    }

    [Fact]
    public async Task AScannedImageSentToAProcessIsRecognizedByOcr()
    {
        var templateId = await CreateInvoiceTemplateAsync("idp-queue-scans");
        // The process links queued files to the stored invoice template.
        var processes = new IdpProcessesService(Factory, TestUser.Create(true));
        await processes.CreateProcess(new IdpProcessInputModel { Name = "idp-scans", TemplateId = templateId });
        var queue = new IdpQueueService(Factory, _recognizer, NullLogger<IdpQueueService>.Instance);
        var scan = _recognizer.GetImageBytesFromPdf(Pdf([("INVOICE", 50, 150), ("67890", 130, 120)]));

        // As api/Idp/Files does with an image.
        await queue.AddItem((await processes.GetProcessIdByName("idp-scans"))!.Value, await new IdpStorageService(Factory).UploadFileAsync(scan, "scan.png"));

        // GetItem is asked for finished states in the named process, and the test expects it to
        // return the item already recognized.
        var item = await queue.GetItem(IdpQueueItemStatus.Complete, IdpQueueItemStatus.CompleteWithError, CancellationToken.None, "idp-scans");
        Assert.Equal(IdpQueueItemStatus.Complete, item!.Status);
        // The result JSON holds one field, read by OCR from the rendered scan.
        Assert.Equal("67890", JsonSerializer.Deserialize<IdpTemplateResult>(item.ResultJson!)!.TextElements.Single().Text);
    }

    [Fact]
    public async Task ThePagesOfAPdfSentToAProcessAreRecognizedAndTakenInTurn()
    {
        var templateId = await CreateInvoiceTemplateAsync("idp-queue-invoices");
        var processes = new IdpProcessesService(Factory, TestUser.Create(true));
        // CreateProcess reports success with an empty string and a duplicate name with an error
        // key, without throwing.
        Assert.Equal("", await processes.CreateProcess(new IdpProcessInputModel { Name = "idp-queue", TemplateId = templateId }));
        Assert.Equal("IdpProcessNameAlreadyExists", await processes.CreateProcess(new IdpProcessInputModel { Name = "idp-queue", TemplateId = templateId }));
        var processId = (await processes.GetProcessIdByName("idp-queue"))!.Value;
        var queue = new IdpQueueService(Factory, _recognizer, NullLogger<IdpQueueService>.Instance);

        // As api/Idp/FilesMultiple does: each page is stored and queued on its own.
        foreach (var page in new PdfReader().GetPages(Pdf([("INVOICE", 20, 170), ("111", 100, 140)], [("INVOICE", 20, 170), ("222", 100, 140)])))
        {
            // Each page is uploaded as its own PDF and queued as a separate item.
            await queue.AddItem(processId, await new IdpStorageService(Factory).UploadFileAsync(page, "scan.pdf"));
        }

        var taken = new List<string>();
        // Takes finished items until GetItem returns null; the pattern both checks for null and
        // names the item.
        while (await queue.GetItem(IdpQueueItemStatus.Complete, IdpQueueItemStatus.CompleteWithError, CancellationToken.None, "idp-queue") is { } item)
        {
            taken.Add(JsonSerializer.Deserialize<IdpTemplateResult>(item.ResultJson!)!.TextElements.Single().Text!);
        }

        // Items are taken in the order they were queued: the first page's number comes before the
        // second's.
        Assert.Equal(["111", "222"], taken);
        // Every queue item of the process must have ended Complete, none with an error.
        Assert.All(await processes.BuildQueueItemDetailsViewModel(processId), i => Assert.Equal(IdpQueueItemStatus.Complete, i.Status));
    }
}
