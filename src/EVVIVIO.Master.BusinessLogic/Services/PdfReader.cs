using Docnet.Core;
using Docnet.Core.Converters;
using Docnet.Core.Models;
using EVVIVIO.Master.IDP.Core.Interfaces;
using EVVIVIO.Master.IDP.Core.SerializationTypes;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Reads PDF documents with Docnet (PDFium): splits them into pages, renders a page to a PNG image
/// and reads the words of its text layer with their places on that image.
/// </summary>
public class PdfReader : IPdfReader
{
    /// <summary>
    /// Pages are rendered at twice their size in points (144 dpi).
    /// </summary>
    private const double Scale = 2;

    public List<byte[]> GetPages(byte[] pdfDocument)
    {
        int count;
        using (var document = DocLib.Instance.GetDocReader(pdfDocument, new PageDimensions(Scale)))
        {
            count = document.GetPageCount();
        }

        return Enumerable.Range(0, count).Select(i => DocLib.Instance.Split(pdfDocument, i, i)).ToList();
    }

    public static bool IsPdf(byte[] file) => file.AsSpan().StartsWith("%PDF"u8);

    /// <summary>
    /// The page (0-based) as a PNG image on a white background, with the words of its text layer.
    /// </summary>
    public static (byte[] Png, int Width, int Height, List<IdpTextElement> Words) ReadPage(byte[] pdfDocument, int pageIndex)
    {
        using var document = DocLib.Instance.GetDocReader(pdfDocument, new PageDimensions(Scale));
        if (pageIndex < 0 || pageIndex >= document.GetPageCount())
        {
            throw new ArgumentOutOfRangeException(nameof(pageIndex), "The document has no such page.");
        }

        using var page = document.GetPageReader(pageIndex);
        int width = page.GetPageWidth(), height = page.GetPageHeight();
        using var image = Image.LoadPixelData<Bgra32>(page.GetImage(new NaiveTransparencyRemover(255, 255, 255)), width, height);
        using var png = new MemoryStream();
        image.SaveAsPng(png);
        return (png.ToArray(), width, height, ToWords(page.GetCharacters()));
    }

    /// <summary>
    /// Joins the characters into words: a word ends at a blank or where the text goes back to the
    /// left (a new line).
    /// </summary>
    private static List<IdpTextElement> ToWords(IEnumerable<Character> characters)
    {
        var words = new List<IdpTextElement>();
        IdpTextElement? word = null;
        foreach (var character in characters)
        {
            var box = character.Box;
            if (char.IsWhiteSpace(character.Char) || char.IsControl(character.Char) || (word != null && box.Left < word.X))
            {
                word = null;
                if (char.IsWhiteSpace(character.Char) || char.IsControl(character.Char))
                {
                    continue;
                }
            }

            if (word == null)
            {
                word = new IdpTextElement { Text = "", X = box.Left, Y = box.Top, Width = 0, Height = 0 };
                words.Add(word);
            }

            int right = Math.Max(word.X + word.Width, box.Right), bottom = Math.Max(word.Y + word.Height, box.Bottom);
            word.Text += character.Char;
            word.Y = Math.Min(word.Y, box.Top);
            word.Width = right - word.X;
            word.Height = bottom - word.Y;
        }

        return words;
    }
}
